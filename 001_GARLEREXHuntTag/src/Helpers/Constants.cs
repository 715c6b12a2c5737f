namespace GARLEREX.HuntTag.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// Shell route names, matched against the current location and used to navigate back.
        /// </summary>
        public static class RouteEnum
        {
            public const string TagsPage = nameof(Views.TagsPage);
            public const string TagsNoDataPage = nameof(Views.TagsNoDataPage);
            public const string HunterTaggingQuestionnaire = nameof(Views.HunterTaggingQuestionnaire);
            public const string TransportationForm = nameof(Views.TransportationForm);
            public const string LicensePage = nameof(Views.LicensesPage);
        }
    }
}
