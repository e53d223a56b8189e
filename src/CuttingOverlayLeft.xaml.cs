using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using MovieStudio.Classes;
using Ash_Lang2.Interop;

namespace MovieStudio {
	/// <summary>
	/// Das ist die Steuerungskachel für den linken Cutting Overlay Bereich
	/// </summary>
	public partial class CuttingOverlayLeft:UserControl, INotifyPropertyChanged {
		public delegate void DeleteClickDelegate(CuttingOverlayLeft sender);
		public event DeleteClickDelegate DeleteClick;

		private string m_sLabelCaption;

		/// <summary>
		/// The control is its own DataContext, so the XAML binding to LabelCaption resolves here.
		/// </summary>
		public CuttingOverlayLeft() {
			InitializeComponent();

			/// Datacontext aktualisieren
			this.DataContext = this;

			/// Änderung der größe der Userctrl an LayoutChanged hängen
			this.SizeChanged += new SizeChangedEventHandler(CuttingOverlayLeft_SizeChanged);
		}

		/// <summary>
		/// Zeiteinstellung der überblendung 
		/// </summary>
		public void SetTimestamp(double fTimestamp) {
			/// Labelanzahl von LEN=> Get Length
			LabelCaption = Lang._("MovieStudio.CuttingOverlayLeft.DurationLabelOfCut", 
				"Length %TIMESTAMP%").Replace("%TIMESTAMP%", 
				Classes.utils.FormatTimeString(fTimestamp));
		}

		public string LabelCaption {
			get {
				return m_sLabelCaption;
			}
			// Notifies even when the value is unchanged, so durationLabel refreshes on every set.
			set {
				m_sLabelCaption = value;
				if(PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("LabelCaption"));
				}
			}
		}

		/// <summary>
		/// The label shows only while the tile is more than 20 px wider than it. With an 80 px
		/// label, 101 px fades it in and 100 px fades it out.
		/// </summary>
		private void CuttingOverlayLeft_SizeChanged(object sender, SizeChangedEventArgs e) {
			/// wenn die größe kleiner wird als 20px vom durationLabel dann wird Fadeout aufgerufen
			if(e.NewSize.Width > durationLabel.ActualWidth + 20) {
				durationLabel.BeginStoryboard(MainWindow.Instance.DefaultFadeInStoryboard);
			}
			else {
				durationLabel.BeginStoryboard(MainWindow.Instance.DefaultFadeOutStoryboard);
			}
		}


		/// <summary>
		/// Fades image from opacity 0 to 1 over half a second.
		/// </summary>
		public void StartCuttingStoryboard() {
			/// Storyboardstart; Animation innen im grid
			LayoutRoot.BeginStoryboard((Storyboard)this.Resources["OnLoaded1"]);
		}
		/// <summary>
		/// Standard PropertyChangedEventHandler
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Löschbutton events; wenn der löschButton ausgelöst wird --> BubbleEvent von löschen zur Methode über DeleteClick
		/// --> hier wird Mausklick geregelt "=" klick auf machen im linken cutting Overlay
		/// </summary>
		private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			// Passes the tile itself, so one handler can tell which of several tiles was clicked.
			if(DeleteClick != null) {
				DeleteClick(this);
			}
		}
	}
}
