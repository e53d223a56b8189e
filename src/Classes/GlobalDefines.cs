/*
 * Holds the program's shared constants and maps MainCommands values to localized text.
 * GetItemActionCommandString returns a plain translated string. GetMenuTranslationObject returns
 * an Ash_Lang2 TranslationObject bound to a WPF target and property. The remaining static readonly
 * fields collect sizes, limits, file extensions, project-type values, storage keys and help-topic
 * IDs that other classes read. The class has no access modifier, so it is internal to its
 * assembly.
 */
using System;

namespace MovieStudio.Classes
{
	/// <summary>
	///  Globale Defines, Konstanten, etc..
	/// </summary>
	class GlobalDefines
	{
		/// <summary>
		/// Each case passes a translation key and an English fallback to Lang.@_. Commands without
		/// a case return an empty string rather than null.
		/// </summary>
		public static string GetItemActionCommandString(MainCommands command)
		{
			switch (command)
			{
				case MainCommands.itemdelete:
					return Ash_Lang2.Interop.Lang.@_("MovieStudio.Command.itemdelete", "Delete item");
				case MainCommands.itemsplitting:
					return Ash_Lang2.Interop.Lang.@_("MovieStudio.Command.itemsplitting", "Split video");
				case MainCommands.itemstartend:
					return Ash_Lang2.Interop.Lang.@_("MovieStudio.Command.itemstartend", "Cut start / end");
				// The key used here is "MovieStudio.Command.itemeffects", not one ending in
				// "itemaddeffect", so translation tables must carry that name.
				case MainCommands.itemaddeffect:
					return Ash_Lang2.Interop.Lang.@_("MovieStudio.Command.itemeffects", "Effects");
				default: return "";
			}
		}

		/// <summary>
		/// Each case hands the target and property to Lang._to together with its key and fallback,
		/// so the translated text is written into that dependency property.
		/// </summary>
		public static Ash_Lang2.Interop.TranslationObject GetMenuTranslationObject(MainCommands command, System.Windows.DependencyObject target, System.Windows.DependencyProperty property)
		{
			switch (command)
			{
				case MainCommands.redo:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuEdit.Redo", "Redo", target, property);
				case MainCommands.undo:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuEdit.Undo", "Undo", target, property);
				case MainCommands.settings:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuSettings.Settings", "General options...", target, property);
				case MainCommands.exitprogram:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuFile.ExitProgram", "Exit", target, property);
				case MainCommands.language:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuSettings.Language", "Language...", target, property);
				case MainCommands.helpcontents:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuHelp.Contents", "Contents", target, property);
				case MainCommands.helpabout:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuHelp.About", "About...", target, property);
				case MainCommands.newproject:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuFile.NewProject", "New project", target, property);
				case MainCommands.loadproject:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuFile.LoadProject", "Load project...", target, property);
				case MainCommands.saveproject:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuFile.SaveProject", "Save project", target, property);
				case MainCommands.saveprojectas:
					return Ash_Lang2.Interop.Lang._to("MovieStudio.MainWindowUserControl.MenuFile.SaveProjectAs", "Save project as...", target, property);
				// Unmapped commands still get a TranslationObject, with the key "no key" and the
				// text "**** " followed by the enum name. For example, a command named foo shows
				// "**** foo".
				default:
					return new Ash_Lang2.Interop.TranslationObject("no key", "**** " + command.ToString(), target, property);
			}
		}

		/// <summary>
		/// Because these are static readonly fields rather than const, other assemblies read their
		/// values at run time instead of copying them in at compile time.
		/// </summary>
		public static readonly string MovieStudioProInstallationRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Pelmerel\Pelmerel Movie Studio Pro";
		public static readonly string MovieStudioProExeName = "MovieStudioPro.exe";
		public static readonly string CheckFullVersionParameterName = "-checkFullVersion";
		public static readonly double MinItemScreenWidth = 5.0;
		public static readonly double MinItemLength = 0.1;
		
		/// <summary>
		/// MinPanelScaleValue and MaxPanelScaleValue bound a panel's scale to the range 0.1 to
		/// 60.0.
		/// </summary>
		public static readonly double MinPanelScaleValue = 0.1;
		public static readonly double MaxPanelScaleValue = 60.0;
		public static readonly double VideoFileListScaleValue = 100.0;
		public static readonly double EffectFileListScaleValue = 100.0;
		public static readonly double OverlayFileListScaleValue = 100.0;
		public static readonly double ThemeMainListScaleValue = 100.0;
		public static readonly double ThemeSubListScaleValue = 100.0;

		/// <summary>
		/// Default lengths for newly created text, picture and transition items, in the same unit
		/// as MinItemLength.
		/// </summary>
		public static readonly double DefaultTextItemLength = 200.0;
		public static readonly double DefaultPictureItemLength = 30.0;
		public static readonly double DefaultTransitionItemLength = 2.0;
		/// <summary>
		/// Timeline pixel sizes are unsigned, so code that subtracts them must avoid going below
		/// zero.
		/// </summary>
		public static readonly uint timeline_item_y_offset = 0;
		public static readonly uint timeline_height = 200;
		public static readonly uint timeline_videoitem_imagewidth = 150;
		public static readonly uint timeline_videoitem_height = 150;
		public static readonly uint timeline_textitem_height = 20;
		public static readonly uint timeline_subtitleitem_height = 20;
		public static readonly uint timeline_musicitem_height = 20;
		public static readonly uint timeline_imageitem_height = 150;
		public static readonly uint timeline_backgrounditem_height = 150;
		public static readonly uint timeline_transitionitem_height = 150;

		public static readonly double NormalizeTargetDBValue = 89.0;
		
		public static readonly uint ainetprefix = 0x10000;

		/// <summary>
		/// The REG_ names are storage keys. SelectOutputFilePage, for example, passes
		/// REG_LASTFOLDER_OUTPUTTREEVIEW to MainWindow.Instance.LoadString and StoreString to
		/// remember the last output folder.
		/// </summary>
		public static readonly string REG_CURRENT_LANGUAGE = "langID";

		/// <summary>
		/// A project stores its type under the key "type", with one of the four ProjectType_
		/// strings below as the value.
		/// </summary>
		public static readonly string ProjectTypeKey = "type";
		public static readonly string ProjectType_CreateMovie = "CreateMovie";
		public static readonly string ProjectType_CutCommercials = "CutCommercials";
		public static readonly string ProjectType_Convert = "Convert";
		public static readonly string ProjectType_CreateMovieEx = "CreateMovieEx";

		/// <summary>
		/// Extensions include the leading dot, so they can be appended directly to a base file
		/// name.
		/// </summary>
		public static readonly string MovieEditorProjectExtension = ".msproj";

		public static readonly string VideoCacheFileExtension = ".vcache";

		public static readonly string VideoShortCacheFileExtension = ".vscache";

		/// <summary>
		/// The age limit for video cache files is 14 days.
		/// </summary>
		public static readonly double MaxVideoFileCacheAgeDays = 14.0;

		public static readonly double CutCommercialsAudioFadeDurationOnCut = 0.5;

		public static readonly string REG_STORE_AUTOSAVE = "lastautosaveuri";
		public static readonly string REG_STORE_LASTSAVE = "lastsaveuri";
		public static readonly string REG_FILELIST_SORTMETHOD = "filelistSortMethod";
		public static readonly string REG_FIRSTSTART = "firstStart";
		public static readonly string REG_LASTFOLDER_AUDIOITEMTREEVIEW = "lastFolderAudioTreeview";
		public static readonly string REG_LASTFOLDER_VIDEOITEMTREEVIEW = "lastFolderVideoTreeview";
		public static readonly string REG_LASTFOLDER_CONVERTSELECTFILES = "lastFolderConvertInput";
		public static readonly string REG_LASTFOLDER_THEMESSELECTFILES = "lastFolderThemeInput";
		public static readonly string REG_LASTFOLDER_OUTPUTTREEVIEW = "lastFolderOutputTreeview";
		public static readonly string REG_LASTFOLDER_VIDEOITEMTREEVIEW_CUTCOMMERCIALS = "lastFolderVideoTreeviewCutCommercials";
		public static readonly string REG_LAST_OUTPUT_PROFILE = "lastMediaProfileSelected";
		public static readonly string REG_LAST_OUTPUT_PROFILE_FORMAT = "lastMediaProfileFormatSelected";
		public static readonly string REG_LAST_WINDOW_POSITION_X = "lastWindowPositionX";
		public static readonly string REG_LAST_WINDOW_POSITION_Y = "lastWindowPositionY";
		public static readonly string REG_LAST_WINDOW_SIZE_W = "lastWindowSizeW";
		public static readonly string REG_LAST_WINDOW_SIZE_H = "lastWindowSizeH";
		public static readonly string REG_LAST_WINDOW_MAXIMIZED = "lastWindowMaximized";

		/// <summary>
		/// These keys store whether autosave is on and its interval in minutes.
		/// </summary>
		public static readonly string REG_AUTOSAVE_ENABLED = "autosaveenabled";
		public static readonly string REG_AUTOSAVE_EVERY_X_MINUTE = "autosaveminutes";

		public static readonly string REG_DISABLE_THREADS = "disablethreads";

		/// <summary>
		/// Thread counts are fixed here and not read from settings.
		/// </summary>
		public static readonly int NUMBER_OF_RESOLVER_THREADS = 2;
		public static readonly int NUMBER_OF_PRIORITY_RESOLVER_THREADS = 2;

		public static readonly int MinimumDisplayWidth = 1280;
		public static readonly int MinimumDisplayHeight = 1024;

		/// <summary>
		/// The base preview type is kept only as a full type name string, while each concrete
		/// preview type below is held as a Type object.
		/// </summary>
		public static readonly string PREVIEWITEMTYPE_BASE = "MovieStudio.Classes.AccordionItems.IPreviewItem";
		public static readonly Type PREVIEWITEMTYPE_VIDEO = typeof(AccordionItems.VideoPreviewItem);
		public static readonly Type PREVIEWITEMTYPE_AUDIO = typeof(AccordionItems.AudioPreviewItem);
		public static readonly Type PREVIEWITEMTYPE_EFFECT = typeof(AccordionItems.EffectPreviewItem);
		public static readonly Type PREVIEWITEMTYPE_MAINTHEME = typeof(AccordionItems.ThemeMainPreviewItem);
		public static readonly Type PREVIEWITEMTYPE_THEMEITEM = typeof(AccordionItems.ThemeSubPreviewItem);
		public static readonly Type PREVIEWITEMTYPE_OVERLAY = typeof(AccordionItems.OverlayPreviewItem);

		/// <summary>
		/// Help topic IDs are returned by page properties such as SelectOutputFilePage.HelpTopic.
		/// </summary>
		public static readonly string HelpIDSettings = "ms_help_settings";
		public static readonly string HelpIDContents = "ms_help_contents";

		public static readonly string HelpIDMainEditorPage = "ms_help_main_editor_page";
		public static readonly string HelpIDOutputWizardSelectFormatPage = "ms_help_output_select_format_page";
		public static readonly string HelpIDOutputWizardSelectFormatProfilePage = "ms_help_output_select_format_profile_page";
		public static readonly string HelpIDOutputWizardSelectQualityPage = "ms_help_output_select_quality_page";
		public static readonly string HelpIDOutputWizardSelectFilePage = "ms_help_output_select_file_page";
		public static readonly string HelpIDOutputWizardProgressPage = "ms_help_output_progress_page";
		public static readonly string HelpIDCuttingStartEndWindow = "ms_help_cutting_start_end";
		public static readonly string HelpIDItemSplittingDialog = "ms_help_splitting_dialog";
		public static readonly string HelpIDConverterSelectFilesPage = "ms_help_convert_select_files_page";
		public static readonly string HelpIDConverterSelectOutputFolderPage = "ms_help_convert_select_output_folder_page";
		public static readonly string HelpIDConverterProgressPage = "ms_help_convert_progress_page";
		public static readonly string HelpIDFinishedOutputPage = "ms_help_finished_output_page";
		public static readonly string HelpIDCutCommercialsSelectInputfile = "ms_help_cut_commercials_select_input_file";
		public static readonly string HelpIDCutCommercialsCutCommercialsPage = "ms_help_cut_commercials_cutting_page";
		public static readonly string HelpIDCreateMovieSelectThemePage = "ms_help_create_movie_selecttheme_page";
		public static readonly string HelpIDCreateThemedMoviesSelectInputfiles = "ms_help_themed_select_input_files";
		public static readonly string HelpIDSelectDrivePage = "ms_help_select_drive_page";

		/// <summary>
		/// The timeline frame rate is 50.
		/// </summary>
		public static readonly int TimelineFramerate = 50;

		/// <summary>
		/// The undo stack is capped at 20 entries.
		/// </summary>
		public static readonly int MaximalUndoStackSize = 20;
	}
}
