/*
 * Shows a modal start screen where the user picks a first task, and returns that choice to the
 * caller. Execute attaches the window to its owner and shows only the module buttons that the
 * current feature set enables. It then blocks in ShowDialog. Each choice handler stores a
 * StartupWindowAction in m_Action and sets DialogResult, which closes the window. Execute returns
 * the stored action only when the result is true, and None otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using MovieStudio.Dialogs;
using static Ash_Inet.Ash_Inet2;
using Ash_Lang2.Interop;
using Common;
using MovieStudio.Classes;
using System.Resources;
using Peru;
using MovieStudio.Interop;

namespace MovieStudio
{
	public partial class StartupWindow : AshWindowBase
	{
		/// <summary>
		/// Values Execute hands back to the caller; None means no choice was confirmed.
		/// </summary>
		public enum StartupWindowAction
		{ 
			None,
			CreateMovie,
			CreateMovieEx,
			OpenProject,
			CutCommercials,
			ConvertFiles,
			LoadLastProject,
		}
		/// <summary>
		/// Written by a handler just before it sets DialogResult to true, and read by Execute once
		/// ShowDialog returns.
		/// </summary>
		private StartupWindowAction	m_Action = StartupWindowAction.None;

		public StartupWindow()
		{
			InitializeComponent();

			// The title and the marketplace caption are filled in from the Loaded handler rather
			// than here.
			Loaded += StartupWindow_Loaded;
		}

		private void StartupWindow_Loaded(object sender, RoutedEventArgs e)
		{
			Title = Codeman.ApplicationName;

			MarketplaceButton.Content = Ash_Inet.AshInetManager.MenuItemsGetText(AinetMenuID.MP_STATUS);
		}

		private void CheckVideoResolution()
		{
			// Verify min resolution supported ...
			if (!MainWindow.Instance.bScreenResolutionChecked)
			{
				// The flag is set before the size check, so the warning appears at most once per
				// MainWindow instance, whether or not the display passes.
				MainWindow.Instance.bScreenResolutionChecked = true;

				if (!Peru.SystemInformation.CheckAvailableDisplaySize(GlobalDefines.MinimumDisplayWidth, GlobalDefines.MinimumDisplayHeight))
				{
					string	caption = Lang._("MovieStudio.MainWindow.MonitorSize.Caption", "Screen resolution not supported");
					string	message = Lang._("MovieStudio.MainWindow.MonitorSize.Message", "%APPNAME% is designed for a minimum screen resolution of %XRES% x %YRES% at a scaling of %DPISCALE% DPI. To avoid graphical problems please switch to a higher resolution.");
							// Each placeholder in the localized text is replaced in turn; a
							// translation that lacks a placeholder is simply left unchanged by
							// that step.
							message = message.Replace("%APPNAME%", Codeman.ApplicationName);
							message = message.Replace("%XRES%", GlobalDefines.MinimumDisplayWidth.ToString());
							message = message.Replace("%YRES%", GlobalDefines.MinimumDisplayHeight.ToString());
							message = message.Replace("%DPISCALE%", Peru.SystemInformation.GetMontiorDPI(0).ToString());

					MessageDialog.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
		}

		public StartupWindowAction Execute(Window owner)
		{
			// The owner must be set before ShowDialog so the modal window belongs to it;
			// CenterOnParent positions against the same window.
			Owner = owner;

			CenterOnParent(owner);

			// List feature supported ...

			Features features = Moviestudio.Instance.GetFeatures();

			// Collapsed, unlike hidden, buttons take no layout space, so the remaining buttons
			// close up.
			createMovieButton.Visibility = features.EnableCreateMovieModule ? Visibility.Visible : Visibility.Collapsed;
			cutCommercialsButton.Visibility = features.EnableCutCommercialsModule ? Visibility.Visible : Visibility.Collapsed;
			convertButton.Visibility = features.EnableConverterModule ? Visibility.Visible : Visibility.Collapsed;

			// Show modal ...

			bool?	ok = ShowDialog();
			// ShowDialog returns a nullable bool. Only true yields m_Action, so the close button
			// or closing the window gives None even if an action was stored earlier.
			if ((ok != null) && ((bool)ok))
			{
				return(m_Action);
			}
			return(StartupWindowAction.None);
		}

		private void addSeparator(MenuItem parent)
		{
			Separator	separator = new Separator();
			// Applies the shared SeparatorStyle when the resource is found; otherwise the
			// separator keeps its default look.
			Style		style = (Style)MainWindow.Instance.loadResource("SeparatorStyle");
			if (style != null)
			{
				separator.Style = style;
			}

			parent.Items.Add(separator);
		}

		private void createMovie_Click(object sender, RoutedEventArgs e)
		{
			// With the theme wizard enabled, the button opens a choice menu; otherwise it acts
			// exactly like the empty project entry.
			if (Moviestudio.Instance.GetFeatures().EnableThemeCreationWizard)
			{
				ContextMenu		contextMenu = new ContextMenu();

				MenuItem		menuItemCreateEmptyProject	= new MenuItem();
								menuItemCreateEmptyProject.Header = Lang._("MovieStudio.StartupWindow.CreateEmptyProject", "Create empty project");
								menuItemCreateEmptyProject.Click += createMovieMenuItemClick;
				contextMenu.Items.Add(menuItemCreateEmptyProject);

				MenuItem		menuItemCreateThemedProject	= new MenuItem();
								menuItemCreateThemedProject.Header = Lang._("MovieStudio.StartupWindow.CreateThemedProject", "Create project using the theme wizard");
								menuItemCreateThemedProject.Click += createMovieExMenuItemClick;
				contextMenu.Items.Add(menuItemCreateThemedProject);
		
				// Load last project ...

				if (Peru.System.FileExists(Moviestudio.Instance.LastProjectUri))
				{
					Separator	separator = new Separator();
					Style		style = (Style)MainWindow.Instance.loadResource("SeparatorStyle");
					if (style != null)
					{
						separator.Style = style;
					}
					contextMenu.Items.Add(separator);

					MenuItem		menuItemLoadLastProject = new MenuItem();
									menuItemLoadLastProject.Header = Lang._("MovieStudio.StartupWindow.LoadLastProject", "Load last project");
									menuItemLoadLastProject.Click += LoadLastProjectMenuItemClick;

					contextMenu.Items.Add(menuItemLoadLastProject);
				}

				// Picking an entry closes the dialog through that entry's handler, while
				// dismissing the menu leaves the start window open.
				contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
				contextMenu.PlacementTarget = createMovieButton;
				contextMenu.IsOpen = true;
			}
			else
			{
				createMovieMenuItemClick(sender, e);
			}
		}

		private void createMovieMenuItemClick(object sender, RoutedEventArgs e)
		{
			m_Action = StartupWindowAction.CreateMovie;
			// Setting DialogResult to true closes the modal window and makes ShowDialog return
			// true.
			DialogResult = true;
		}

		private void LoadLastProjectMenuItemClick(object sender, RoutedEventArgs e)
		{
			m_Action = StartupWindowAction.LoadLastProject;
			DialogResult = true;
		}

		private void createMovieExMenuItemClick(object sender, RoutedEventArgs e)
		{
			// Load Theme wizard ...

			m_Action = StartupWindowAction.CreateMovieEx;
			DialogResult = true;
		}

		private void openProject_Click(object sender, RoutedEventArgs e)
		{
			m_Action = StartupWindowAction.OpenProject;
			DialogResult = true;
		}

		private void cutCommercials_Click(object sender, RoutedEventArgs e)
		{
			m_Action = StartupWindowAction.CutCommercials;
			DialogResult = true;
		}

		private void convertFiles_Click(object sender, RoutedEventArgs e)
		{
			m_Action = StartupWindowAction.ConvertFiles;
			DialogResult = true;
		}

		private void closeProgram_Click(object sender, RoutedEventArgs e)
		{
			// False closes the window, and Execute then returns None.
			DialogResult = false;
		}

		private void upgrade_Click(object sender, RoutedEventArgs e)
		{
		}

		private void upgrade_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

        private void MarketplaceButton_Click(object sender, RoutedEventArgs e)
		{
			// Opens the marketplace in the browser, tagged with the startup position, while the
			// start window stays open.
			Ash_Inet.AshInetManager.OpenWebTargetInBrowser2("marketplace", "x-pos=startup");
		}
	}
}
