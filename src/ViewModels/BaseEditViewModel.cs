/*
 * Base for editing view models: it drives a header's action and back buttons through an
 * IHeaderAction, and asks before discarding edits. Derived classes set HasChanges and call the
 * protected helpers as their state changes.
 */
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Views;

namespace RapidServiceRequest.ViewModels
{
	public class BaseEditViewModel : BaseViewModel
	{
		private readonly IHeaderAction headerActionProvider;
		/// <summary>
		/// Set by derived classes. While false, ConfirmBackCommand lets the view close without
		/// asking.
		/// </summary>
		protected bool HasChanges;

		public BaseEditViewModel(IHeaderAction headerActionProvider, AppData appData) : base(appData)
		{
			this.headerActionProvider = headerActionProvider;
		}

		protected void SetHeaderFlags(params UIHeaderFlags[] newFlags) =>
			headerActionProvider.SetHeaderFlags(newFlags);

		/// <summary>
		/// Returns early when the wanted flag is already present, so ReplaceHeaderFlag is only
		/// called on a real change. Otherwise it passes the ActionStates group together with the
		/// single flag to keep.
		/// </summary>
		protected void UpdateHeaderActionButtonState(bool enableButton)
		{
			if (enableButton)
			{
				if (headerActionProvider.HeaderFlags.HasFlag(UIHeaderFlags.ActionEnabled)) return;
				headerActionProvider.ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionEnabled);
			}
			else
			{
				if (headerActionProvider.HeaderFlags.HasFlag(UIHeaderFlags.ActionDisabled)) return;
				headerActionProvider.ReplaceHeaderFlag(UIHeaderFlags.ActionStates, UIHeaderFlags.ActionDisabled);
			}
		}

		/// <summary>
		/// Follows the same pattern as the action button, using the BackStates group and the
		/// BackEnabled/BackDisabled flags.
		/// </summary>
		protected void UpdateHeaderBackButtonState(bool enableButton)
		{
			if (enableButton)
			{
				if (headerActionProvider.HeaderFlags.HasFlag(UIHeaderFlags.BackEnabled)) return;
				headerActionProvider.ReplaceHeaderFlag(UIHeaderFlags.BackStates, UIHeaderFlags.BackEnabled);
			}
			else
			{
				if (headerActionProvider.HeaderFlags.HasFlag(UIHeaderFlags.BackDisabled)) return;
				headerActionProvider.ReplaceHeaderFlag(UIHeaderFlags.BackStates, UIHeaderFlags.BackDisabled);
			}
		}

		/// <summary>
		/// When exiting from view, confirms whether editing can be discarded without saving data
		/// </summary>
		public async Task<bool> ConfirmBackCommand()
		{
			if (!HasChanges) return true;
			return await RSRApp.Instance.DialogService.ConfirmBackActionWhenEditing(appData);
		}
	}
}
