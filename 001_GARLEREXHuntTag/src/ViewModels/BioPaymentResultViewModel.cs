using AutoMapper;

using GARLEREX.Library;
using GARLEREX.Library.Extensions;
using GARLEREX.Shared.HuntTagApp.Interfaces;
using GARLEREX.Shared.HuntTagApp.Models;
using GARLEREX.Shared.Models;
using GARLEREX.Shared.ViewModels.Base;

using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GARLEREX.HuntTag.ViewModels
{
    /// <summary>
    /// Result screen after a tag payment. It builds a primary and a secondary message from the
    /// transaction's badges and status, and it records the transaction when the agent goes home.
    /// </summary>
    public class BioPaymentResultViewModel : HuntTagViewModelBase
    {
        #region Constructor
        public BioPaymentResultViewModel(
            INavigationService navigationService,
            IDialogService dialogService,
            IFormFactor formFactor,
            IAppStore appStore,
            ILogger<BioPaymentResultViewModel> logger) :
            base(navigationService, dialogService, formFactor, appStore, logger)
        {        
            StatusBarColor = Color.White;

            _shouldSaveDataOnDisappearing = false;
            _debug_bypass_back = false;

            NavBackCommand = new Command(async () => await ExecuteNavBackCommand());
            NavCustomerIdentificationCommand = new Command(async () => await ExecuteNavCustomerIdentificationCommand());
        }
        #endregion

        #region Properties
        public ICommand NavCustomerIdentificationCommand { get; }
        public ICommand NavBackCommand { get; }

        public DataEntry ParentDataEntry => !string.IsNullOrEmpty(HuntTransaction.DataEntryKeyStr) ? AppStore.GetDataEntry(HuntTransaction.DataEntryKeyStr) : null;

        public string PrimaryMessage => _primaryMessage;
        private string _primaryMessage;

        public string SecondaryMessage => _secondaryMessage;
        private string _secondaryMessage;

        public bool IsSettingDelayed => HuntTransaction.AqsTransactionStatus == AqsTransactionStatus.Delayed;
        #endregion

        #region Methods

        /// <summary>
        /// Site settings must load before the message is built, because BuildResponseMessage reads
        /// _siteSettings.ResultTagMessage.
        /// </summary>
        public override async Task OnAppearingAsync()
        {
            await GetSiteSettingsAsync();
            BuildResponseMessage();
            NotifyPropertyChanged();
        }

        private async Task GetSiteSettingsAsync()
        {
            // Only delayed transactions refresh the settings. Any other status keeps whatever
            // _siteSettings already holds.
            if (HuntTransaction.AqsTransactionStatus == AqsTransactionStatus.Delayed)
            {
                // Site setting periodically updates on API call
                var apiResponse = await PostAsync<SiteSettings, SiteSettings>(AqsWebApi.APPSITESETTINGSSERVICE, SiteSettings);
                // On failure the error is only logged and the earlier settings stay in place. The
                // screen still renders.
                if (apiResponse.Status.Check(Constants.InvalidResponse))
                {
                    string error = apiResponse.Status.GetDescription();
                    if (string.IsNullOrEmpty(error))
                        error = "Returned invalid response";

                    _logger.LogError($"Failed to GetSiteSettings via app/api: {error}");
                }
                else
                {
                    _siteSettings = apiResponse.ResultObject;
                }
            }
        }

        private void BuildResponseMessage()
        {
            StringBuilder stringBuilder = new StringBuilder();
            StringBuilder secondaryMessageStringBuilder = new StringBuilder();

            // Each per-type count is reused later in the delayed-status wording of the secondary
            // message.
            int antlerlesCount = HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.Antlerless).Count();
            if (antlerlesCount > 0)
            {
                if (antlerlesCount == 1)
                    stringBuilder.Append($"{antlerlesCount} Antlerless");
                else
                    stringBuilder.Append($"{antlerlesCount} Antlerless");
            }

            int antlerCount = HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.Antlered).Count();
            if (antlerCount > 0)
            {
                // A comma goes in only when an earlier part was written, so no message starts with
                // ", ".
                if (stringBuilder.ToString().Length > 0)
                    stringBuilder.Append(", ");

                if (antlerCount == 1)
                    stringBuilder.Append($"{antlerCount} Antlered");
                else
                    stringBuilder.Append($"{antlerCount} Antlered");
            }

            int armsList = HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.ArmsLockup).Count();
            if (armsList > 0)
            {
                if(stringBuilder.ToString().Length > 0)
                    stringBuilder.Append(", ");

                if (armsList == 1)
                    stringBuilder.Append($"{armsList} Arms Lock-up");
                else
                    stringBuilder.Append($"{armsList} Arms Lock-up");
            }

            var expireDate = "";
            // Only the first badge is read. If its date is blank, the loop breaks and no expiry is
            // shown, even if later badges have one.
            foreach (var badge in HuntTransaction.Badges)
            {
                if (!string.IsNullOrWhiteSpace(badge.ExpirationDate) && string.IsNullOrEmpty(expireDate))
                {
                    expireDate = badge.ExpirationDate;
                }
                else
                {
                    //PMP-311 Take earlier expire date,already sorted byt expiredata for multibade
                    break;
                }
            }
            // An expiry dated before today is dropped, and HuntTransaction.ExpirationDate is set
            // to null. An expiry of today is kept and stored with " 23:59", so it stays valid to
            // the end of that day. DateTime.Parse uses the current culture and throws on text it
            // cannot read.
            if (!string.IsNullOrEmpty(expireDate))
            {
                // PMP-299
                if (DateTime.Parse(expireDate) < DateTime.Now.Date)
                {
                    expireDate = "";
                    HuntTransaction.ExpirationDate = null;
                }
                else
                {
                    HuntTransaction.ExpirationDate = expireDate + " 23:59";
                }
            }

            if (!string.IsNullOrEmpty(expireDate))
            {
                if (stringBuilder.ToString().Length > 0)
                    stringBuilder.Append(", ");
                stringBuilder.Append($"Valid Until: {expireDate}");
            }

            // A non-empty site message replaces the badge summary completely. Only the expiry is
            // appended to it.
            if (!string.IsNullOrEmpty(_siteSettings.ResultTagMessage))
            {
                var sb = new StringBuilder();
                sb.Append($"{_siteSettings.ResultTagMessage}");
                if (!string.IsNullOrEmpty(expireDate))
                    sb.Append($", Expires: {expireDate}");
                _primaryMessage = sb.ToString();
            }
            else
            {
                // For example, 2 antlerless and 1 antlered badge with no expiry give "2
                // Antlerless, 1 Antlered Paid".
                _primaryMessage = $"{stringBuilder.ToString()} {HuntTransaction.AqsTransactionStatus}";
            }

            if (HuntTransaction.AqsTransactionStatus == AqsTransactionStatus.Paid)
            {
                _secondaryMessage = $"Customer can be issued no more than {HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.Antlered).Count()} Antlered permit associated with this TXN ID.\r\nCustomer can be issued no more than {HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.ArmsLockup).Count()} Arms Locked permit(s) associated with this transaction ID.\r\nCustomer can be issued no more than {HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.Antlerless).Count()} Antlerless associated with this transaction ID";
            }
            else
            {
                secondaryMessageStringBuilder.Append($"Please ensure customer contact info matches information on customer's proof of sale. ");
                secondaryMessageStringBuilder.Append($"This transaction may apply to up to ");

                if (HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.Antlered).Any())
                    secondaryMessageStringBuilder.Append($"   {antlerCount} antlered, ");

                if (HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.ArmsLockup).Any())
                    secondaryMessageStringBuilder.Append($"   {armsList} arms-locked, ");

                if (secondaryMessageStringBuilder.ToString().EndsWith(","))
                    secondaryMessageStringBuilder.Remove(secondaryMessageStringBuilder.ToString().Length - 1, 1);

                secondaryMessageStringBuilder.Append($" and ");

                if (HuntTransaction.Badges.Where(x => x.BadgeType == BadgeType.Antlerless).Any())
                    secondaryMessageStringBuilder.Append($"  {antlerlesCount} antlerless hunt(s). ");

                if (!string.IsNullOrWhiteSpace(expireDate))
                {
                    secondaryMessageStringBuilder.Append($"  This authorization expires on {expireDate}");
                }

                _secondaryMessage = secondaryMessageStringBuilder.ToString();
            }

            // A TagPrint of 0 falls back to the badge count. For example, 3 badges with TagPrint 0
            // report 3 queued tags.
            int tagPrints = HuntTransaction.TagPrint;
            if (tagPrints == 0 && HuntTransaction.Badges.Count > 0)
            {
                tagPrints = HuntTransaction.Badges.Count;
            }

            // This runs last, so for a delayed transaction it overwrites the secondary message
            // built above.
            if (HuntTransaction.AqsTransactionStatus == AqsTransactionStatus.Delayed)
            {
                _secondaryMessage = $"The DOW system is currently seeing delayed connections. Your device has queued {tagPrints} tag(s) pending the connection return.";
            }
        }

        /// <summary>
        /// IsBusy stops a second tap from starting another navigation while one is still running.
        /// </summary>
        public async Task ExecuteNavCustomerIdentificationCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // Print a second receipt for paid online transaction
            if (HuntTransaction.AqsTransactionStatus == AqsTransactionStatus.Paid) // PMP-308 add new hunt license
                HuntTransaction.UpdateStatus(AqsTransactionStatus.PrintLicense);

            await NavigateToPageAsync(Routes.CustomerIdentificationPage, false, 2);

            IsBusy = false;
        }

        public override async Task<bool> ExecuteNavBackCommand()
        {
            if (IsBusy)
                return false;

            IsBusy = true;

            // Print a second receipt for paid online transaction
            if (HuntTransaction.AqsTransactionStatus == AqsTransactionStatus.Paid)
                HuntTransaction.UpdateStatus(AqsTransactionStatus.PrintLicense);

            await NavigateToPageAsync(Routes.ICheckListPage);

            IsBusy = false;

            return true;
        }

        //*** BEGIN PMP-337
        protected override async Task<bool> ExecuteNavHome()
        {
            if (IsBusy)
                return false;

            IsBusy = true;

            // The status is set to Completed before the dispatch call, so the reported transaction
            // is already complete.
            HuntTransaction.UpdateStatus(AqsTransactionStatus.Completed);

            // PMP-293 (add tagId to dataEntry:background)
            var bioUrlPath = $"transactions/tagdispatch?tx={HuntTransaction.OriginalQRCode}" +
                                                     $"&type={HuntTransaction.TransactionType}" +
                                                     $"&qty={HuntTransaction.TagPrint}"; // total unique hunttags printed

            // Badge details are appended only when BioUrl contains the path part before '?'. Each
            // badge adds "&badges=code:shortName:type".
            if (Constants.BioUrl.Contains(bioUrlPath.Split('?')[0], StringComparison.InvariantCultureIgnoreCase))
            {
                foreach (var badge in HuntTransaction.Badges)
                {
                    bioUrlPath = $"{bioUrlPath}&badges={badge.BadgeCode}:{badge.ShortName}:{badge.BadgeType}";
                }
            }

            // new API
            var apiResponse = await AqsPutAsync<WildlifeLicenseTransactionResponse, string>(AqsWebApi.TAGGINGTRACKING, bioUrlPath);
            // A failed report is only logged. Saving and navigation still go ahead.
            if (apiResponse.LogEntries.HasAny(x => x.Status == BusinessModels.MessageType.F))
                _logger.LogWarning($"Failed:RECORD TRANSACTION via Alcau api: You can't stop, and you're not ready to give up yet. {bioUrlPath}");
            else
                _logger.LogInformation($"RECORD TRANSACTION Alcau api: Huzzah! It worked! {bioUrlPath}");

            // app store saves over itself, don't call more than once at a time
            await RecordSoldPermitsAsync();
            // This save happens after RecordSoldPermitsAsync has finished, so the two app-store
            // writes never overlap.
            if (!string.IsNullOrEmpty(HuntTransaction.DataEntryKeyStr))
                AppStore.AddOrUpdateDataEntry(ParentDataEntry);

            await NavHomeAsync();//PMP-420

            IsBusy = false;

            return true;
        }
        //*** END PMP-337
        #endregion
    }
}
