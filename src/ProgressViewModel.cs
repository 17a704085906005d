using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Ixtevo.objectifBootstrapper
{
	/// <summary>
	/// Follows the overall progress of Burn's apply within the user interface.
	/// </summary>
	public class ProgressViewModel : ViewModelBase
	{
		#region members

		readonly MainViewModel _mainViewModel;
		int _progress;

		#endregion

		#region Konstruktor

		/// <summary>
		/// Creates a new instance of the ProgressViewModel
		/// </summary>
		/// <param name="mainViewModel">The mainView model</param>
		public ProgressViewModel(MainViewModel mainViewModel)
		{
			_mainViewModel = mainViewModel;
			_mainViewModel.Bootstrapper.Progress += ApplyProgress;
		}

		#endregion

		#region Eigenschaften

		/// <summary>
		/// Gets or sets the overall percentage of the apply.
		/// </summary>
		public int Progress
		{
			get
			{
				return _progress;
			}
			set
			{
				if (_progress != value)
				{
					_progress = value;
					FirePropertyChanged("Progress");
				}
			}
		}

		#endregion

		#region Methoden

		void ApplyProgress(object sender, ProgressEventArgs e)
		{
			Progress = e.OverallPercentage;

			// A cancel that the user confirmed during apply only sets Canceled; answering Cancel
			// here is how it reaches Burn.
			e.Result = _mainViewModel.Canceled ? Result.Cancel : Result.Ok;
		}

		#endregion
	}
}
