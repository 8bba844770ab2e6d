/*
 * Shows the current operator's mission checklists as an accordion of groups and keeps the
 * checklist file on disk and on the server in step. OnAppearing sets the operator's file name and
 * asks LoadMission whether to clear, reload or keep the page. LoadContent reads the JSON file,
 * offering a download when it is missing, and builds one accordion item per group with GroupItem.
 * Tapping a checklist opens ChecklistPage; its "ChecklistClosed" message makes ChecklistsCompleted
 * roll completion up to the groups, save the file and upload it if the checklist changed.
 * DisplayMessage swaps the whole view for a single message and disables sync.
 */
using Launchpad.GALVADOR.Code;
using Launchpad.GALVADOR.ViewModels;
using Launchpad.LIB.Models.Checklists;
using Newtonsoft.Json;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.XForms.Accordion;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Launchpad.GALVADOR.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChecklistManagerPage : ContentPage
	{
		/// <summary>
		/// Mission reference handed to LoadMission.ClearLoadOrContinue; set to "" when no mission
		/// is selected.
		/// </summary>
		string _currentMission;

		/// <summary>
		/// Deserialized checklist file; null until this mission's file has loaded, and
		/// OnDisappearing saves only when it is not null.
		/// </summary>
		Collection _checklistCollection;
		string _fileName;
		/// <summary>
		/// Last checklist page opened here; the ChecklistClosed handler acts only on messages from
		/// this instance.
		/// </summary>
		ChecklistPage _checklistPage;

		/// <summary>
		/// Set false when OnAppearing finds no mission, which stops OnDisappearing from saving.
		/// </summary>
		bool _isMissionLoaded;

		public ChecklistManagerPage()
		{
			InitializeComponent();

			// The bool payload says whether the closed checklist changed, and ChecklistsCompleted
			// uploads only when it is true.
			MessagingCenter.Subscribe<ChecklistPage, bool>(this, "ChecklistClosed", (sender, checklistChanged) =>
			{
				if (sender == _checklistPage) //Only the checklist this page opened: a manager of an earlier session may still be subscribed
					ChecklistsCompleted(checklistChanged);
			});
		}

		/// <summary>
		/// Called from OnAppearing without await, so every failure is caught here and shown with
		/// DisplayMessage rather than thrown.
		/// </summary>
		private async Task LoadContent()
		{
			if (App.SessionSettings.MissionId <= 0)
			{
				DisplayMessage("No active mission");
				return;
			}

			Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;
			_currentMission = App.SessionSettings.MissionReference; //In case MissionClosed is fired before ChecklistCollection has loaded

			stackMessage.IsVisible = false;
			stackOuter.IsVisible = true;

			// Sync status is reset on each load, so a previous mission's result is not shown.
			labelSendResults.TextColor = (Color) Application.Current.Resources["SecondaryTextColor"];
			labelSendResults.Text = "No syncs this session";

			try
			{
				// The accordion must end up as the first child, because ChecklistsCompleted reads
				// Children[0].
				stackChecklists.Children.Clear();
				_checklistCollection = null; //Not saved on leaving unless this mission's checklist loads

				// TryDownload returns an empty string on success and error text otherwise; it
				// strips the server folder to get the local name.
				if (!FileIO.FileExists(App.SessionSettings.MissionFolder, _fileName)) //Try download
				{
					string errorMsg = await TryDownload("Uploads\\Operator\\" + _fileName);
					if (!string.IsNullOrEmpty(errorMsg))
					{
						DisplayMessage(errorMsg);
						return;
					}
					// DisplayMessage("Downloading...") hid the list and cleared the title, so both
					// are restored here.
					stackMessage.Children.Clear();
					stackMessage.IsVisible = false;
					stackOuter.IsVisible = true;
					Title = "FOM " + App.SessionSettings.MissionId + " - Issue " + App.SessionSettings.IssueNumber;
				}


				// Checked again because a download can finish without producing the file.
				if (FileIO.FileExists(App.SessionSettings.MissionFolder, _fileName))
				{
					string jsonChecklist = FileIO.ReadFileToText(App.SessionSettings.MissionFolder, _fileName);
					_checklistCollection = JsonConvert.DeserializeObject<Collection>(jsonChecklist);

					SfAccordion accordion = new SfAccordion();
					accordion.DynamicSizeMode = DynamicSizeMode.Content;
					// At most one group is expanded at a time.
					accordion.ExpandMode = ExpandMode.SingleOrNone;

					//Top level. These are the checklist groups
					foreach (Group group in _checklistCollection.Groups)
					{
						accordion.Items.Add(GroupItem(group));
					}
					stackChecklists.Children.Add(accordion);

					// False so the first roll-up saves the file without uploading.
					ChecklistsCompleted(false);
					// Sync is enabled only once a collection is loaded; DisplayMessage turns it
					// off again.
					toolBarSync.IsEnabled = true;
				}
				else
				{
					DisplayMessage("Checklist file not found");
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.ToString());
				DisplayMessage(e.Message);
			}
		}

		/// <summary>
		/// Builds one group's item: a header with a 50-wide completed-time badge and the bold group
		/// name, and a content grid with one row per checklist in Checklists order.
		/// ChecklistsCompleted relies on row i holding checklist i.
		/// </summary>
		private AccordionItem GroupItem(Group group)
		{
			ChecklistGroupViewModel checklistGroupVM = new ChecklistGroupViewModel()
			{
				checklistGroup = group
			};

			//Include group title in binding now we have ChecklistGroupViewModel
			AccordionItem accordionItem = new AccordionItem() { BindingContext = checklistGroupVM };
			Grid gridHeader = new Grid { Padding = new Thickness(10, 0, 10, 0) };

			//Completed time for group
			gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
			gridHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


			//Completed time
			Label labelTimeCompleted = new Label
			{
				TextColor = Color.White,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
			};
			// Bound to the group view model, so the badge follows changes to its completed time;
			// the frame colour comes from TitleBackgroundColor.
			labelTimeCompleted.SetBinding(Label.TextProperty, "TimeCompletedFormated");

			Frame frame = new Frame() { CornerRadius = 3, BorderColor = Color.White, Padding = new Thickness(0), Margin = new Thickness(3) };
			frame.Content = labelTimeCompleted;
			frame.SetBinding(BackgroundColorProperty, "TitleBackgroundColor");

			Grid.SetColumn(frame, 0);

			// The name is set once rather than bound, so it is not refreshed if the view model
			// changes.
			Label labelGroup = new Label { TextColor = Color.White, Text = checklistGroupVM.GroupName, HeightRequest = 40, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
			Grid.SetColumn(labelGroup, 1);

			gridHeader.Children.Add(frame);
			gridHeader.Children.Add(labelGroup);
			accordionItem.HeaderBackgroundColor = Color.FromHex("#2F2F2F");
			accordionItem.IconColor = Color.White;
			accordionItem.Header = gridHeader;

			//Individual checklists
			Grid gridChecklists = new Grid { Padding = new Thickness(0, 5, 0, 0), BackgroundColor = Color.FromHex("#FFFFFF") }; //The list

			for (int i = 0; i < checklistGroupVM.checklistGroup.Checklists.Count; i++)
			{
				ChecklistViewModel checklistVM = new ChecklistViewModel()
				{
					checklist = checklistGroupVM.checklistGroup.Checklists[i]
				};

				Grid gridChecklist = new Grid
				{
					Padding = new Thickness(10, 0, 10, 0),
					Margin = new Thickness(10, 0, 10, 0),
					BindingContext = checklistVM,
					BackgroundColor = Color.FromHex("#8F8F8F")
				};

				//Completed time for checklist
				gridChecklist.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
				gridChecklist.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				// Narrow third column holds the ">" navigation arrow.
				gridChecklist.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12, GridUnitType.Absolute) });

				//Completed time
				Label labelChecklistTimeCompleted = new Label
				{
					TextColor = Color.White,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
				};

				labelChecklistTimeCompleted.SetBinding(Label.TextProperty, "TimeCompletedFormated");

				Frame frameChecklist = new Frame() { CornerRadius = 3, BorderColor = Color.White, Padding = new Thickness(0), Margin = new Thickness(3) };
				frameChecklist.Content = labelChecklistTimeCompleted;
				frameChecklist.SetBinding(BackgroundColorProperty, "TitleBackgroundColor");

				Grid.SetColumn(frameChecklist, 0);


				Label checklistName = new Label { TextColor = Color.White, Text = checklistVM.ChecklistName, HeightRequest = 40, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
				Grid.SetColumn(checklistName, 1);

				Label arrowForNav = new Label { TextColor = Color.White, Text = ">", HeightRequest = 40, VerticalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
				Grid.SetColumn(arrowForNav, 2);


				gridChecklist.Children.Add(frameChecklist);
				gridChecklist.Children.Add(checklistName);
				gridChecklist.Children.Add(arrowForNav);

				//Tap actions
				var tapGestureRecognizer = new TapGestureRecognizer();
				// checklistVM is declared inside the loop, so each row's handler opens its own
				// checklist.
				tapGestureRecognizer.Tapped += (s, e) =>
				{
					LaunchChecklistPage(checklistVM);
				};
				gridChecklist.GestureRecognizers.Add(tapGestureRecognizer);
				// Column 0, row i: this keeps groupGrid.Children[i] matched to Checklists[i].
				gridChecklists.Children.Add(gridChecklist, 0, i);
			}
			accordionItem.Content = gridChecklists;
			return accordionItem;
		}

		/// <summary>
		/// The cast throws if anything other than a ChecklistViewModel is passed.
		/// </summary>
		private void LaunchChecklistPage(object checklist) //Must use object object type as that's what is passed in the Event Args
		{
			ChecklistViewModel checklistViewModel = (ChecklistViewModel)checklist;
			// Stored so the ChecklistClosed handler can tell this page's close from any other.
			_checklistPage = new ChecklistPage(ref checklistViewModel);
			Navigation.PushAsync(_checklistPage);
		}

		/// <summary>
		/// Asks the user only when connected; returns "" when a checklist file was written,
		/// otherwise an error message.
		/// </summary>
		private async Task<string> TryDownload(string fileName)
		{
			string msg;

			if (NetworkAccess.InternetConnected())
			{

				bool response = await DisplayAlert("Checklist file not found", "Try download from server?", "Yes", "No");
				if (response)
				{
					DisplayMessage("Downloading...");
					Http httpFile = new Http();
					// This message stands unless the checklist download below returns text.
					msg = await httpFile.DownloadFileAsync(App.SessionUser, App.SessionSettings.MissionFolder, fileName);

					//Checklist files are currently made available for all operators so don't know if it's there...
					string checklistFile = await httpFile.DownloadChecklists(App.SessionUser, App.SessionSettings.MissionId);
					// Non-empty text is written under the local file name and clears msg,
					// overriding any error from the first download.
					if (checklistFile != null && !string.IsNullOrEmpty(checklistFile))
					{
						// For example "Uploads\\Operator\\AB_checklist.json" becomes
						// "AB_checklist.json".
						string localFileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);
						FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, localFileName, checklistFile, true);
						msg = ""; //Error messages for file not found may mislead or be misleading as can't know whether file was previously downloaded
					}
					stackChecklists.Children.Clear();
				}
				else
				{
					msg = "File not found";
				}
			}
			else
			{
				msg = "File not found. Try download when connected";
			}

			return msg;
		}

		/// <summary>
		/// Replaces any earlier message, clears the title and disables sync until LoadContent
		/// finishes a load.
		/// </summary>
		private void DisplayMessage(string msg)
		{
			Title = null;
			toolBarSync.IsEnabled = false;
			stackOuter.IsVisible = false;
			stackMessage.Children.Clear();
			stackMessage.IsVisible = true;

			Label label = new Label { Text = msg, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center };
			stackMessage.Children.Add(label);
		}

		/// <summary>
		/// A group's completed time is the latest Completed among its checklists when all are
		/// complete, else DateTime.MinValue. For example, times 10:00 and 10:30 give 10:30; if the
		/// second is incomplete the group gets MinValue. The result goes to the model, which is
		/// saved, and to the view model, which drives the header badge.
		/// </summary>
		private void ChecklistsCompleted(bool lastChecklistChanged)
		{
			//Mostly deals with completion at the group level, but not only.
			//Get latest timestamp from all checklists, store it with the group, and if it is complete hold it in the list for eventual return

			string jsonChecklist;

			// Assumes the accordion built by LoadContent is the first child.
			var pageContent = stackChecklists.Children[0] as SfAccordion;
			foreach (AccordionItem item in pageContent.Items)
			{
				DateTime timeCompleted = DateTime.MinValue;
				bool groupCompleted = true;
				ChecklistGroupViewModel group = (ChecklistGroupViewModel)item.BindingContext;
				Grid groupGrid = (Grid)item.Content;

				for (int i = 0; i < group.checklistGroup.Checklists.Count; i++)
				{
					// Row i's binding context is the view model GroupItem made for Checklists[i].
					ChecklistViewModel checklist = (ChecklistViewModel)groupGrid.Children[i].BindingContext;
					if (checklist.IsCompleted)
					{
						timeCompleted = group.checklistGroup.Checklists[i].Completed > timeCompleted ? group.checklistGroup.Checklists[i].Completed : timeCompleted;
					}
					else
					{
						groupCompleted = false;
						// A later completed checklist can raise this again, but groupCompleted
						// stays false, so the group still gets MinValue.
						timeCompleted = DateTime.MinValue;
					}
				}

				group.checklistGroup.Completed = groupCompleted ? timeCompleted : DateTime.MinValue;
				group.TimeCompleted = groupCompleted ? timeCompleted : DateTime.MinValue;
			}
			// The file is saved on every close, changed or not; only the upload depends on the
			// flag.
			jsonChecklist = SaveChecklist();

			// Only send if last checklist that was changed in this event has been changed, ignore the close with no changes
			if (lastChecklistChanged)
			{
				// Not awaited; the upload reports its result through labelSendResults.
				UploadChecklistAsync(jsonChecklist);
			}
		}

		private string SaveChecklist()
		{
			string jsonChecklist = JsonConvert.SerializeObject(_checklistCollection);

			FileIO.WriteTextToFile(App.SessionSettings.MissionFolder, _fileName, jsonChecklist, true);

			return jsonChecklist;
		}

		/// <summary>
		/// Push to server for flight control
		/// </summary>
		/// <param name="jsonChecklist">Completed checklist</param>
		/// <returns>No response of concern from server. This is more of a heartbeat than a data response</returns>
		private async Task UploadChecklistAsync(string jsonChecklist)
		{
			// Sync is disabled while uploading and re-enabled after either outcome.
			toolBarSync.IsEnabled = false;

			labelSendResults.TextColor = (Color)Application.Current.Resources["SecondaryTextColor"];
			labelSendResults.Text = "Syncing with server...";

			Http http = new Http();

			bool received = await http.UploadString(App.SessionUser, "CHKL", App.SessionSettings.MissionId, jsonChecklist);
			if (received)
			{
				// Time shown as hours and minutes in UTC.
				labelSendResults.Text = "Last sync " + DateTime.UtcNow.ToString("HH:mm UTC");
			}
			else
			{
				labelSendResults.TextColor = (Color)Application.Current.Resources["WarningTextColor"];
				labelSendResults.Text = "Unable to sync";
			}

			toolBarSync.IsEnabled = true;
		}

		/// <summary>
		/// The file name depends on the operator code. A result of 0 clears the page, 1 reloads
		/// content, and any other value leaves the current content as it is.
		/// </summary>
		protected override void OnAppearing()
		{
			// Assumed loaded until ClearLoadOrContinue reports no mission.
			_isMissionLoaded = true;
			_fileName = App.SessionUser.OperatorCode + "_checklist.json";
			base.OnAppearing();

			int loadResult = LoadMission.ClearLoadOrContinue(_currentMission);

			if (loadResult == 0)
			{
				_currentMission = "";
				DisplayMessage("No selected mission to display");
				_isMissionLoaded = false;
				return;
			}

			if (loadResult == 1)
			{
				// Not awaited; LoadContent handles its own errors.
				LoadContent();
			}
		}

		/// <summary>
		/// Save checklist as this page may have been left with it open
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Saves only when a mission is loaded and its collection has been read.
			if (_isMissionLoaded && _checklistCollection != null)
			{
				SaveChecklist();
			}
		}
		#region EventHandlers
		/// <summary>
		/// Manual sync sends the current collection without writing the file; the button is enabled
		/// only after a load.
		/// </summary>
		private void ToolbarItem_SyncClicked(object sender, EventArgs e)
		{
			string jsonChecklist = JsonConvert.SerializeObject(_checklistCollection);
			UploadChecklistAsync(jsonChecklist);
		}
		#endregion
	}
}
