using GARLEREX.HintTag;
using GARLEREX.HuntTag.Clients;
using GARLEREX.HuntTag.Services;
using GARLEREX.HuntTag.ViewModels;
using GARLEREX.HuntTag.Views;
using GARLEREX.Shared.Clients;

namespace GARLEREX.HuntTag
{
	public partial class App : Application, IHaveArguments<object?>
	{
		public static new App Current => (App)Application.Current;

		private object? _startupArgument;
		public object? StartupArgument
		{
			// Read-once: the finally clears the stored argument after every read, so a second read
			// returns null until a new app link arrives.
			get {
				try {
					switch (_startupArgument)
					{
						// A HuntTag built without an explicit HuntCode falls back to the code
						// parsed from its URI before it is returned.
						case HuntTag huntTag:
							huntTag.HuntCode ??= huntTag.HuntCodeFromUri;
							break;
						case NotificationArguments:
						case null:
							break;
						// Only HuntTag, NotificationArguments and null are accepted; any other
						// stored type throws, and the finally still clears it.
						default:
							throw new FormsException("argument not handled");
					}
					return _startupArgument;
				}
				finally {
					_startupArgument = null;
				}
			}
		}

		public App() {
			InitializeComponent();
			// the Start page isn't displayed because it's part of the StatusPage 
			// and the OnAppearing() isn't raised for it...
			MainPage = new NavigationPage(new StatusPage()) {
				BarBackgroundColor = (Color)Current.Resources["TileColorDark"],
				BarTextColor = Color.White,
			};
			// so, this is how we force the Start page to be displayed...
			((NavigationPage)MainPage).PushAsync(new Start {
				BindingContext = ((NavigationPage)MainPage).CurrentPage?.BindingContext,
			});
			Library.Application.Initialize();
		}

		protected override void OnAppLinkRequestReceived(Uri uri) {
			trycatch.Execute(() => {
				$"{uri}".ShowToast(ToastLength.Long);
				// The link is stored as the startup argument, so a later StartupArgument read also
				// sees it unless it has already been consumed.
				_startupArgument = new HuntTag(true) { HuntCode = $"{uri}" };
				if (_startupArgument is HuntTag code) {
					// Blocks on .Result while on the app-link callback; failures surface as
					// exceptions caught by trycatch.Execute.
					var requestResult = Services.DataProvider.RequestTaggerForHuntCodeAsync(code.HuntCode,
						Preferences.Get(nameof(Preference.LicenseeNumber),
							Preference.LicenseeNumber.Default()) ?? string.Empty).Result;
					if (requestResult.IsSuccessful) {
						if (MainPage.Navigation.ModalStack.LastOrDefault() is HuntTagPage huntTagPage) {
							// The hunt tag page is dismissed first, so the next check looks at
							// whatever modal page was beneath it.
							huntTagPage.PopModalAsync();
							var id = (requestResult.Data as RequestedHuntCodeModel)?.UserId ?? string.Empty;
							// Saving is skipped when a code redemption page is already on top of
							// the modal stack.
							if (MainPage.Navigation.ModalStack.LastOrDefault() is not RequestCodeRedemptionPage) {
								huntTagPage.SaveCodeAndUserRequest(id, _startupArgument);
							}
						}
						else {
							Current.MainPage.DisplayAlert("Uri",
								"Uri Successfully Opened\n" + uri,
								"OK");
						}
					}
					else {
						Current.MainPage.DisplayAlert("Uri Open Error",
							$"{requestResult.ErrorMessage}",
							"OK");
					}
				} else if (_startupArgument is NotificationArguments arguments) {
					$"NotificationArguments: {uri}"
						.ShowToast(ToastLength.Long);
				} else {
					Current.MainPage.DisplayAlert("Unhandled Uri Error",
						"Unhandled Uri\n" + _startupArgument,
						"OK");
				}
			});
		}

		protected override void OnSleep() {
			trycatch.Execute(() => {
				// Nightly work is rescheduled only with the Battery permission; cancelling first
				// keeps a single schedule, starting one hour after sleep.
				if (Permissions.IsGrantedAsync<Permissions.Battery>().Result) {
					Utility.cancelNightly();
					Utility.scheduleNightly(startAfterHours: 1);
				}
			});
		}

		protected async override void OnStart() {
			try {
				if (!Services.DataProvider.StartUpTasksComplete)
					await Services.DataProvider.DoStartUpTasksAsync();
			}
			catch (Exception ex) {
				// can't start app
				await MainPage.DisplayAlert("Startup", $"DoStartUpTasksAsync() failed: {ex.Message}", "OK");
			}
		}

		protected async override void OnResume() {
			try {
				if (!Services.DataProvider.RestoreTasksComplete) {
					await trycatch.Async.Execute(async () => {
						// enforce cleanup only runs once per day
						var lastCleanup = Preferences.Get<DateTime>(Preference.LastCleanup.Key(), DateTimeOffset.MinValue.DateTime);
						// Cleanup has already run if the last run is later than midnight today,
						// e.g. a run at 08:00 postpones a resume at 15:00 the same day.
						if (lastCleanup > DateTime.Now.StartOfDay()) {
							$"{Capability.CleaningData.Enum}: delayed"
								.WriteLine();
						} else {
							var deletedOnServerCount = await UpdateAssets.DeleteAssetsOnMobile();
							$"DeleteAssetsOnMobile {Enum.GetName(typeof(Theme), Theme.Tag)} deleted {deletedOnServerCount}"
								.WriteLine();
							var serverPageNodeUpdates = await UpdateAssets.UpdatePageNodesAsync();
							$"UpdatePageNodesAsync: {serverPageNodeUpdates}"
								.WriteLine();
							// The timestamp is written only after both cleanup steps finish, so a
							// failure in either retries on the next resume.
							Preferences.Set(Preference.LastCleanup.Key(), DateTime.Now);
						}
						var message = await Services.DataProvider.DoRestoreTasksAsync();
						if (message.IsNullOrEmpty()) {
							$"DoRestoreTasksAsync"
								.WriteLine();
							return;
						}
						// A non-empty message from DoRestoreTasksAsync counts as a failure and
						// goes to the error handler below.
						throw new FormsException($"{message}");
					}, ex => {
						var ignorableException =
							ex.Message.Contains("Connection failed because") ||
							ex.Message.Contains("The request timed out.") ||
							ex.Message.Contains("Cannot access a disposed object.");
						// Connection, timeout and disposed-object errors are reported only while
						// restore is still incomplete; all other errors are always reported.
						if (!Services.DataProvider.RestoreTasksComplete || !ignorableException) {
							trycatch.Report(ex);
						}
						// The returned value is true for errors that are not ignorable.
						return !ignorableException;
					}, complete: null, rethrow: false, finallyBlock: null);
				}
				if (Capability.PhoningHome.Allowed) {
					Services.ActivityMonitorService.Instance.App = Services.ActivityMonitorService.Instance.App with {
						LicenseeNumber = Preferences.Get(nameof(Preference.LicenseeNumber), Preference.LicenseeNumber.Default()) ?? string.Empty,
					};
					Services.ActivityMonitorService.Instance.Login = Services.ActivityMonitorService.Instance.Login with {
						LicenseeNumber = Preferences.Get(nameof(Preference.LicenseeNumber), Preference.LicenseeNumber.Default()) ?? string.Empty,
					};
					var hostname = ActivityMonitorService.Hostname();
					var ips = ActivityMonitorService.IPs();
					var signIn = ActivityMonitorService.Instance.Login with {
						SignInBegin = DateTime.Now,
						SignOutEnd = default,
						Hostname = $"{hostname}",
						IpTelephone = ips.Telephone,
						IpInternet = ips.Internet,
						LicenseeNumber = Preferences.Get(nameof(Preference.LicenseeNumber), Preference.LicenseeNumber.Default()) ?? string.Empty,
					};
					// Polls every 10 ms with no upper limit, so sign-in reporting waits until the
					// auth token becomes valid.
					while (!Defaults.FirebaseAuthtoken.IsValid())
						await Task.Delay(10);
					var signInItem = Constants.CODES.FirstOrDefault(x => x.Name == "Sign In");
					Analytics.TrackEvent(nameof(SignIn),
						new Dictionary<string, string> {
							[$"{nameof(AppMobileClient)}"] = JsonSerializer.Serialize(ActivityMonitorService.Instance.App),
							[$"{nameof(SignInStatusModel)}"] = JsonSerializer.Serialize(signIn),
							[$"{nameof(SignIn.CodeScanned)}"] = JsonSerializer.Serialize((signInItem, DateTime.Now, "OnStart")),
						});
					// Not awaited: the login update finishes in the background and its result is
					// only logged.
					ActivityMonitorService.Instance
						.UpdateLoginClient(additionalClaims: signIn)
						.ContinueWith(task => {
							if (task.Result.IsSuccessStatusCode) {
								task.Result.StudyLog();
								return;
							}
							trycatch.Execute(() => {
								var debug = task.Result;
								// An HTML error page is logged by status code only, rather than
								// its full body.
								if ($"{debug}".StartsWith("<!DOCTYPE html>")) {
									$"ActivityMonitorService.UpdateClientAsync failed: {debug.StatusCode}"
										.WriteLine();
								} else {
									$"ActivityMonitorService.UpdateClientAsync failed: {task.Result.Content.ReadAsStringAsync().Result}"
										.WriteLine();
								}
							});
						});
					$"{nameof(SignIn)}: Completed"
						.WriteLine();
				} else {
					$"{nameof(SignIn)}: {Capability.PhoningHome.Enum}"
						.WriteLine();
				}
				trycatch.Execute(() => {
					// The breadcrumb cache is fetched only while the stored preference is empty,
					// so later resumes reuse it.
					if (!Preferences.Get(Preference.SiteBreadcrumbs.Key(), string.Empty).HasContent()) {
						var dataProvider = new FirestoreDataProvider(Defaults.LicenseeNumber, Defaults.GarleRexPortalUrl);
						var breadcrumbsResponse = dataProvider.ReadAsync<CheckCalls>(
							id: $"{nameof(App)}.{nameof(OnResume)}({Defaults.LicenseeNumber})").Result;
						var breadcrumbs = breadcrumbsResponse.Document ?? new CheckCalls();
						Preferences.Set(Preference.SiteBreadcrumbs.Key(), JsonSerializer.Serialize(breadcrumbs.Breadcrumbs));
						$"check call cache updated"
							.WriteLine();
					}
				});
			}
			catch (Exception ex) {
				Analytics.TrackEvent(nameof(ex), new Dictionary<string, string> {
					{ "Message", $"{ex.Message}" },
				});
				await MainPage.DisplayAlert("Resume failure", $"DoRestoreTasksAsync() failed: {ex.Message}", "OK");
			}
		}

	}
}
