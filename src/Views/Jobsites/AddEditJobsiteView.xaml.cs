/*
 * Runs the screen for adding, cloning or updating a jobsite, with its view model built in the
 * constructor over the app's data. A show command that carries a jobsite picks the mode from the
 * record's ID and name, sets the header title and hands the record to the view model. Focusing the
 * state, country or type entry sends a command that opens an auto-suggest list. The chosen item
 * comes back as an AutoSuggestResultCommand to OnShown, which fills the matching entry and moves
 * focus on. The header action saves through the view model and, on success, opens the jobsite
 * detail screen.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.ViewModels.Jobsites;
using RapidServiceRequest.Views.AutoSuggest;
using RapidServiceRequest.Views.Controls;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Jobsites
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditJobsiteView : RSRScreenContentView
    {
        /// <summary>
        /// Set in OnShown from the incoming jobsite; only Add versus the other two changes what is
        /// sent after a save.
        /// </summary>
        private enum EditType
        {
            Add,
            Clone,
            Update
        }

        /// <summary>
        /// Stays null until a show command carrying a jobsite arrives.
        /// </summary>
        private string headerLabel = null;

        private EditType editType = EditType.Add;

        // VM
        private readonly AddEditJobsiteViewModel viewModel = null;

        public override string HeaderIcon => "landscape";

        public override string HeaderLabel => headerLabel;

        public AddEditJobsiteView()
        {
            InitializeComponent();

            RSRApp app = RSRApp.Instance;
            BindingContext = viewModel = new AddEditJobsiteViewModel(this, app.Data);
        }

        public override void PreShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);

            // Only the title is chosen here; the mode and the view model record are set in
            // OnShown.
            if (arg is ShowAddEditJobsiteUICommand command && command.Jobsite != null)
            {
                if (command.Jobsite.ID > 0)
                {
                    headerLabel = Resx.AppResources.JobsiteEdit_Title;
                }
                else
                {
                    headerLabel = Resx.AppResources.JobsiteAdd_Title;
                }
            }
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);

            // Removing before adding keeps one subscription when OnShown runs again, for example
            // on return from an auto-suggest list. A new delegate over the same method and target
            // compares equal, so the removal matches, and it does nothing when no handler is
            // attached.
            txb_State.FocusChanged -= new EntryWithIcon.FocusChangedEventHandler(txb_State_FocusChanged);
            txb_State.FocusChanged += new EntryWithIcon.FocusChangedEventHandler(txb_State_FocusChanged);

            txb_Country.FocusChanged -= new EntryWithIcon.FocusChangedEventHandler(txb_Country_FocusChanged);
            txb_Country.FocusChanged += new EntryWithIcon.FocusChangedEventHandler(txb_Country_FocusChanged);

            txb_Type.FocusChanged -= new EntryWithIcon.FocusChangedEventHandler(txb_Type_FocusChanged);
            txb_Type.FocusChanged += new EntryWithIcon.FocusChangedEventHandler(txb_Type_FocusChanged);

            if (arg is ShowAddEditJobsiteUICommand command && command.Jobsite != null)
            {
                if (command.Jobsite.ID > 0)
                {
                    headerLabel = Resx.AppResources.JobsiteEdit_Title;
                    editType = EditType.Update;
                    // The second argument is true only for an existing record and false for the
                    // add and clone cases.
                    viewModel.SetEditRecord(command.Jobsite, true);
                }
                else
                {
                    headerLabel = Resx.AppResources.JobsiteAdd_Title;
                    // A record with ID 0 and a blank name is a fresh Add; with ID 0 and a name
                    // such as "North Yard" it is a Clone of copied data.
                    if (command.Jobsite.JobsiteName.IsNullOrWhitespace())
                    {
                        editType = EditType.Add;
                    }
                    else
                    {
                        editType = EditType.Clone;
                    }
                    viewModel.SetEditRecord(command.Jobsite, false);
                }
            }
            else if (arg is AutoSuggestResultCommand selectionCommand)
            {
                // Tag holds the entry that opened the list and is compared by reference to route
                // the result.
                if (selectionCommand.Tag == txb_State)
                {
                    if (selectionCommand.SelectedItem is Resx.State state)
                    {
                        // Focus moves country, then state, then postal code, and from type to
                        // location, so picking in that order walks the form.
                        txb_State.EntryText = state?.StateName;

                        // Move focus after selecting
                        txb_PostalCode.Focus();
                    }
                }
                else if (selectionCommand.Tag == txb_Country)
                {
                    if (selectionCommand.SelectedItem is Resx.Country country)
                    {
                        txb_Country.EntryText = country?.CountryName;

                        // Move focus after selecting
                        txb_State.Focus();
                    }
                }
                else if (selectionCommand.Tag == txb_Type)
                {
                    if (selectionCommand.SelectedItem is JobsiteType type)
                    {
                        txb_Type.EntryText = type?.TypeName;

                        // Move focus after selecting
                        txb_Location.Focus();
                    }
                }
            }
        }

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            ProcessFullScreenBackCommandInternal(viewModel, arg);
        }

        public override async void HeaderActionTapCommandReceived(HeaderActionTapCommandArg arg)
        {
            // Marked handled before the await, so the flag is set before the save finishes.
            arg.Handled = true;

            var jobsite = await viewModel.SaveJobsite();
            // A null result means the save returned no record, and the screen stays open.
            if (jobsite != null)
            {
                // The last argument is true only in Add mode; Clone and Update both pass false.
                SendCommand(this, new ShowJobsiteDetailUICommand(UICommandType.ShowJobsiteDetail, jobsite, editType == EditType.Add));
            }
        }

        private void txb_State_FocusChanged(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                // The states come from the view model's current country, so choosing a country
                // first changes this list.
                var states = Resx.States.Source(viewModel.Country)
                    .Select(p => p.ToAutoCompleteItem())
                    .ToList();

                SendCommand(this, new ShowAutoSuggestUICommand(txb_State, txb_State.EntryWatermarkText, txb_State.Icon, txb_State.IconType, viewModel.State, "\uF002", IconFontType.AwesomeSolid, Color.DarkSlateGray, states, false, false));
            }
        }

        private void txb_Country_FocusChanged(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                var countries = Resx.Countries.Source
                    .Select(p => p.ToAutoCompleteItem())
                    .ToList();

                // The country list does not depend on any other field.
                SendCommand(this, new ShowAutoSuggestUICommand(txb_Country, txb_Country.EntryWatermarkText, txb_Country.Icon, txb_Country.IconType, viewModel.Country, "\uF002", IconFontType.AwesomeSolid, Color.DarkSlateGray, countries, false, false));
            }
        }

        private void txb_Type_FocusChanged(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                // Types
                var types = App.Data.JobsiteTypeTable.GetAllLocal();

                var list = types
                    .Select(p => p.ToAutoCompleteItem())
                    .ToList();

                // Matches the stored type ID against the local table; with no match this is null
                // and is passed as the current selection.
                var type = types.FirstOrDefault(p => p.ID == viewModel.Jobsite.JobsiteType);

                SendCommand(this, new ShowAutoSuggestUICommand(txb_Type, txb_Type.EntryWatermarkText, txb_Type.Icon, txb_Type.IconType, type, "\uF002", IconFontType.AwesomeSolid, Color.DarkSlateGray, list, false, false));
            }
        }
    }
}
