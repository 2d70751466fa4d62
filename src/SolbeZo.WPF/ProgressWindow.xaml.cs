using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;

namespace SolbeZo.WPF
{
	/// <summary>
	/// Shows the progress of a work that runs on a background thread, modally over its owner, and
	/// closes itself when the work ends.
	/// </summary>
	public partial class ProgressWindow : Window
	{
		#region Fields

		private String      _labelTemplate;
		private int         _progress;
		private bool        _workFinished;
		private bool        _closed;

		#endregion

		#region Constructors

		public ProgressWindow()
		{
			InitializeComponent();
			AllowsClosing = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The label's text, with {0} for the percentage; the work's thread may set it too.
		/// </summary>
		public String LabelTemplate
		{
			get
			{
				return _labelTemplate;
			}
			set
			{
				_labelTemplate = value;
				this.InvokeIfRequired(UpdateProgress);
			}
		}

		/// <summary>
		/// False: the user can't close the window while the work runs.
		/// </summary>
		public bool AllowsClosing
		{
			get;
			set;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs the work, which reports a percentage, while the window shows.
		/// </summary>
		/// <returns>The work's result, or default when the user closed the window first</returns>
		public T DoAction<T>(Func<Action<int>, T> action)
		{
			T result = default(T);
			ExceptionDispatchInfo error = null;
			Loaded += (sender, e) =>
			{
				Thread worker = new Thread(() =>
				{
					try
					{
						result = action(ReportProgress);
					}
					catch (Exception ex)
					{
						error = ExceptionDispatchInfo.Capture(ex);
					}
					this.InvokeIfRequired(() =>
					{
						_workFinished = true;
						if (!_closed)
							Close();
					});
				});
				worker.IsBackground = true;
				worker.SetApartmentState(ApartmentState.STA);
				worker.Start();
			};
			ShowDialog();
			if (!_workFinished)
				return default(T);
			if (error != null)
				error.Throw();
			return result;
		}

		public void DoAction(Action<Action<int>> action)
		{
			DoAction<object>(reportProgress =>
			{
				action(reportProgress);
				return null;
			});
		}

		public T DoAction<T>(Func<T> action)
		{
			return DoAction<T>(reportProgress => action());
		}

		private void ReportProgress(int percentage)
		{
			_progress = percentage;
			this.InvokeIfRequired(UpdateProgress);
		}

		private void UpdateProgress()
		{
			ProgressBar.Value = _progress;
			ProgressLabel.Content = _labelTemplate == null ? null : String.Format(_labelTemplate, _progress);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = !_workFinished && !AllowsClosing;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			_closed = true;
		}

		#endregion
	}
}
