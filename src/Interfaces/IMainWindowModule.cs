/*
 * Module contract for the main window: loading and saving a project as item data plus a
 * ValueStore, handling MainCommands, reporting unsaved changes and aborting running processes.
 */
using MovieStudio.Classes;
using MovieStudio.Interop.ItemData;
using Peru;
using System.Collections.Generic;

namespace MovieStudio.Interfaces
{
	internal interface IMainWindowModule
	{
        //Main Methods
        void LoadProject(List<ItemData> aItemDatas, ValueStore valueStore);
        void SaveProject(out List<ItemData> aItemDatas, out ValueStore valueStore);
        void HandleMainCommand(MainCommands command);
        bool HasUnsavedChanges();
        bool AbortRunningProcesses();
	}
}
