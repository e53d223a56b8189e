/*
 * Builds the application's main menu bar. Init clears the given menu and adds FILE, EDIT and
 * SETTINGS, then a MYPELMEREL menu only when the native Ash_Inet2 layer reports items for it, and
 * finally HELP. A disabled "|" entry follows each menu except HELP. Native entries become
 * MainCommands values offset by GlobalDefines.ainetprefix. Every clickable item stores its command
 * in Tag and shares one click handler, which passes the command to MainWindow.HandleMainCommand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ash_Inet;
using Ash_Lang2.Interop;
using MovieStudio.Interop;
using Peru;
using Separator = System.Windows.Controls.Separator;

namespace MovieStudio.Classes
{
    #region class CMainMenuFactory 
    public class CMainMenuFactory
    {
        /// <summary>
        /// Only stores the data; nothing is built until Init is called with the target menu.
        /// </summary>
        public CMainMenuFactory(MenuItemData menuItemData)
        {
            m_MenuItemData = menuItemData;
        }

        public void Init(System.Windows.Controls.Menu mainMenu)
        {
            m_Menu = mainMenu;
            m_Menu.BeginInit();
            // Clearing first means a second Init rebuilds the bar instead of appending duplicate
            // menus.
            m_Menu.Items.Clear();

            MenuItem oMenu;

            // File
            oMenu = new MenuItem();
            oMenu.Header = Lang._to("MovieStudio.MainWindow.MenuFile", "FILE", oMenu, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(oMenu);

            // The bar reads FILE | EDIT | SETTINGS | (MYPELMEREL |) HELP, because the divider is
            // added right after each top-level menu except HELP.
            addVerticalMainSeperator();

            addSubItem(oMenu, MainCommands.newproject);
            addSeparator(oMenu);
            addSubItem(oMenu, MainCommands.loadproject);
            addSubItem(oMenu, MainCommands.saveproject);
            addSubItem(oMenu, MainCommands.saveprojectas);
            addSeparator(oMenu);
            addSubItem(oMenu, MainCommands.exitprogram);

            // Edit
            oMenu = new MenuItem();
            oMenu.Header = Lang._to("MovieStudio.MainWindow.MenuEdit", "EDIT", oMenu, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(oMenu);

            addVerticalMainSeperator();

            addSubItem(oMenu, MainCommands.undo);
            addSubItem(oMenu, MainCommands.redo);

            // Settings

            oMenu = new MenuItem();
            oMenu.Header = Lang._to("MovieStudio.MainWindow.MenuSettings", "SETTINGS", oMenu, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(oMenu);

            addVerticalMainSeperator();

            addSubItem(oMenu, MainCommands.settings);
            addSubItem(oMenu, MainCommands.language);
            // The native count is queried again on each loop test, and the separator is added only
            // when at least one native settings item exists.
            if (Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AINET_MENU_SETTINGS) > 0)
            {
                addSeparator(oMenu);
                for (int i = 0; i < Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AINET_MENU_SETTINGS); ++i)
                {
                    addAshInetMenuItem(oMenu, Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet2.AinetMenuType.AINET_MENU_SETTINGS, i),
                                             Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet2.AinetMenuType.AINET_MENU_SETTINGS, i),
                                             Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet2.AinetMenuType.AINET_MENU_SETTINGS, i));
                }
            }

            // Manage my stuff
            if (Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL) > 0)
            {
                // The whole top-level menu and its divider appear only when the native layer
                // reports at least one item for it.
                oMenu = new MenuItem();
                oMenu.Header = Lang._to("MovieStudio.MainWindow.MenuMyPelmerel", "MYPELMEREL", oMenu, HeaderedItemsControl.HeaderProperty);
                m_Menu.Items.Add(oMenu);

                addVerticalMainSeperator();

                for (int i = 0; i < Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL); ++i)
                {
                    addAshInetMenuItem(oMenu, Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL, i),
                                             Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL, i),
                                             Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet2.AinetMenuType.AINET_MENU_MYPELMEREL, i));
                }
            }

            // Help
            oMenu = new MenuItem();
            oMenu.Header = Lang._to("MovieStudio.MainWindow.MenuHelp", "HELP", oMenu, HeaderedItemsControl.HeaderProperty);
            m_Menu.Items.Add(oMenu);
            addSubItem(oMenu, MainCommands.helpcontents);
            // This separator is added whether or not native help items follow, so helpabout always
            // sits below a divider.
            addSeparator(oMenu);
            
            if (Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AINET_MENU_HELP) > 0)
            {
                for (int i = 0; i < Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AINET_MENU_HELP); ++i)
                {
                    addAshInetMenuItem(oMenu, Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet2.AinetMenuType.AINET_MENU_HELP, i),
                                             Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet2.AinetMenuType.AINET_MENU_HELP, i),
                                             Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet2.AinetMenuType.AINET_MENU_HELP, i));
                }
            }
            addSubItem(oMenu, MainCommands.helpabout);

            // fin
            m_Menu.EndInit();
        }

        /// <summary>
        /// Adds a top-level debug menu with two thumbnail commands; Init does not call it.
        /// </summary>
        void addDebugMenu()
        {
            MenuItem oMenu = new MenuItem();
            oMenu.Header = "*** DEBUG ***";
            m_Menu.Items.Add(oMenu);
            addSubItem(oMenu, MainCommands.Debug_CreateThemeThumbnails);
            addSubItem(oMenu, MainCommands.Debug_CreateTextThumbnails);
        }

        /// <summary>
        /// A disabled MenuItem rather than a Separator, so it shows as a "|" between the horizontal
        /// top-level headers and cannot be clicked.
        /// </summary>
        void addVerticalMainSeperator()
        {
            MenuItem oMenu = new MenuItem();
            oMenu.Header = "|";
            oMenu.IsEnabled = false;
            m_Menu.Items.Add(oMenu);
        }

        /// <summary>
        /// Separator IDs return before either pointer is converted.
        /// </summary>
        void addAshInetMenuItem(MenuItem parent, Ash_Inet2.AinetMenuID nId, IntPtr pCaption, IntPtr IconPath)
        {
            // Separator
            if (nId == Ash_Inet2.AinetMenuID.AINET_MENUID_SEPARATOR)
            {
                addSeparator(parent);
                return;
            }

            // caption
            var sCaption = System.Runtime.InteropServices.Marshal.PtrToStringUni(pCaption);
            // The caption is copied into a managed string before the native buffer is freed.
            // Reversing the two calls would read released memory.
            Ash_Inet2.ainet_FreeWideString(pCaption);

            // build command
            MainCommands cmd = (MainCommands)(GlobalDefines.ainetprefix + (int)nId);
            var oMenu = new MenuItem();
            oMenu.Header = sCaption;
            oMenu.Tag = cmd;
            oMenu.Click += MenuControl_Click;

            // icon
            System.String sTmpIconPath = System.Runtime.InteropServices.Marshal.PtrToStringUni(IconPath);
            Ash_Inet2.ainet_FreeWideString(IconPath);
            // PtrToStringUni returns null for a zero pointer, so entries without an icon get no
            // image.
            if (sTmpIconPath != null)
            {
                BitmapImage oIconImage = new BitmapImage();
                oIconImage.BeginInit();
                oIconImage.UriSource = new System.Uri(Pathes.NativePathToUri(sTmpIconPath).ToString());
                oIconImage.EndInit();

                // Freezing makes the bitmap immutable so WPF can share it without change tracking.
                if (oIconImage.CanFreeze)
                    oIconImage.Freeze();
                oMenu.Icon = new Image { Source = oIconImage };
                ((Image)oMenu.Icon).SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.HighQuality);
            }

            // fin
            parent.Items.Add(oMenu);
        }

        void addSeparator(MenuItem parent)
        {
            var sep = new Separator();
            // If the style resource cannot be loaded, the separator keeps the default WPF look.
            var sepS = (Style)MainWindow.Instance.loadResource("SeparatorStyle");
            if (sepS != null) sep.Style = sepS;
            parent.Items.Add(sep);
        }

        MenuItem addSubItem(MenuItem parent, MainCommands command)
        {
            MenuItem oMenu = new MenuItem();
            oMenu.Header = GlobalDefines.GetMenuTranslationObject(command, oMenu, HeaderedItemsControl.HeaderProperty);
            oMenu.Tag = command;

            oMenu.Click += MenuControl_Click;

            // The icon path comes from the enum name, e.g. MainCommands.undo loads
            // "/Resources/menu_undo.png".
            String sIconPath = "/Resources/menu_" + command.ToString() + ".png";
            oMenu.Icon = new Image { Source = utils.getImageSourceFromResourceFile(sIconPath, true) };
            ((Image)oMenu.Icon).SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.HighQuality);

            parent.Items.Add(oMenu);
            return oMenu;
        }

        void MenuControl_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenu = sender as MenuItem;
            if (oMenu == null)
                return;

            // Every item wired to this handler carries a MainCommands value in Tag, set in
            // addSubItem or addAshInetMenuItem, so the cast holds.
            MainCommands oCmd = (MainCommands)oMenu.Tag;
            MainWindow.Instance.HandleMainCommand(oCmd);
        }

        private System.Windows.Controls.Menu m_Menu;
        private MenuItemData m_MenuItemData;

    }
    #endregion
}
