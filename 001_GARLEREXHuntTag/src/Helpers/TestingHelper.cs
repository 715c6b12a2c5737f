using GARLEREX.HuntTag.Settings;
using GARLEREX.HuntTag.Models;

namespace GARLEREX.HuntTag.Helpers
{
    public class TestingHelper
    {
        /// <summary>
        /// Test helper: only changes the tag when the secure setting asks for a second hunt.
        /// </summary>
        public static void AddSecondHuntIfRequired(Tag tag)
        {
            if (SecureSettings.GetAddSecondHunt())
            {
                // If we are adding a second hunt let's just do it here
                CreateSecondHunt(tag);
            }
        }

        private static void CreateSecondHunt(Tag tag)
        {
            //Create a second hunt by taking the last date of the first hunt and adding a week
            var Hunt2StartDate = tag.LegalHunt1EndDate.AddDays(7);
            var Hunt2EndDate = Hunt2StartDate.AddDays(7);

            tag.LegalHunt2StartDate = Hunt2StartDate;
            tag.LegalHunt2EndDate = Hunt2EndDate;
        }
    }
}
