/*
 * Wraps the ADAV library behind one shared handler and burns a Peru folder tree to Blu-ray.
 * Instance creates the handler lazily under a static lock, and two flags record whether ADAV.Init
 * has run and in which mode. BurnBlurayFolder checks the disc against GetBurnBlurayTypes and
 * builds a DataDiscProject. It copies the folder into the project's virtual disc through the
 * recursive enumerateFolders, then hands the project to a DiscWriter. The Synchronized instance
 * methods share the instance's monitor, so Init, InitExtended, Deinit and a burn on this handler
 * never run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Adav2.Interop;

namespace MovieStudio.Adav
{
	/// <summary>
	/// Adav-Handler
	/// </summary>
	public class AdavHandler
	{
		/// <summary>
		/// Liefert EINE Instanz des Adav-Handlers
		/// </summary>
		public static AdavHandler Instance
		{
			get
			{
				// Taking the static lock around both the null check and the creation means two
				// threads calling Instance at once still get the same object.
				lock (m_instanceLock)
				{
					if (m_instance == null)
					{
						m_instance = new AdavHandler();
					}
					return m_instance;
				}
			}
		}

		/// <summary>
		/// Initialisiert ein Adav-Handler-Objekt
		/// </summary>
		private AdavHandler()
		{
		}

		/// <summary>
		/// Adav initialisieren
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Init()
		{
			// A second call after a successful Init does nothing. If ADAV.Init throws, the flag
			// stays false, so the next call tries again.
			if (m_bIsInitialized)
			{
				return;
			}
			ADAV.Init(Interop.Moviestudio.Instance.License, false);
			m_bIsInitialized = true;
		}

		/// <summary>
		/// Adav Extended initialisieren
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void InitExtended()
		{
			// This returns early only when the extended mode is already active. After a plain Init
			// it calls ADAV.Init again with true, without a Deinit in between.
			if (m_bIsInitialized && m_bInitExtended)
			{
				return;
			}
			ADAV.Init(Interop.Moviestudio.Instance.License,true);
			m_bIsInitialized = true;
			m_bInitExtended = true;
		}

		/// <summary>
		/// Deinitialisiert Adav
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Deinit()
		{
			// Deinit clears both flags, so after a later basic Init, InitExtended runs again.
			if (!m_bIsInitialized)
			{
				return;
			}
			ADAV.Deinit();
			m_bIsInitialized = false;
			m_bInitExtended = false;
		}

		/// <summary>
		/// This lock guards only the creation of the singleton. The instance methods lock on the
		/// handler itself through MethodImplOptions.Synchronized.
		/// </summary>
		private static object m_instanceLock = new object();
		private static AdavHandler m_instance = null;

		/// <summary>
		/// Both flags are read and written only inside the synchronized methods. m_bInitExtended is
		/// only ever true together with m_bIsInitialized.
		/// </summary>
		private bool m_bIsInitialized = false;
		private bool m_bInitExtended = false;

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void BurnBlurayFolder(global::Peru.Uri folderURI, global::Adav2.Interop.Drive selectedDrive, string sTitle, double fWriteSpeed, global::Adav2.Interop.Types.ProgressCallbackHandler writerCallback)
		{
			// Throws before any project is built if the drive has no disc, the disc is not
			// writable, or its medium type is not in the Blu-ray list.
			AdavHandler.CheckWritableDisc(selectedDrive, AdavHandler.GetBurnBlurayTypes());
			Adav2.Interop.Disc disc = selectedDrive.Disc;
			if (!disc.IsWritable)
			{
				throw new Exception("Bluraydisc is not writable");
			}

			DataDiscProject dataDiscProject = new DataDiscProject();
			dataDiscProject.WriteMode = Adav2.Interop.Types.WriteModes.wmNormal;
			dataDiscProject.UDFVersion = Adav2.Interop.Types.ADAVUDFVersions.udfvUDF25;
			dataDiscProject.SetDestDisc(disc);
			// fWriteSpeed is passed in the Blu-ray X-ratio unit, so 4.0 requests a speed of 4 in
			// that unit.
			dataDiscProject.SetWriteSpeed(fWriteSpeed,Adav2.Interop.Types.DriveSpeedUnits.dsuXRatio_BluRay);

			DataDisc dataDisc = dataDiscProject.VirtualDisc;

			//Title setzen
			if (string.IsNullOrEmpty(sTitle))
			{
				//bei Blu-ray ist der String mindestens 1 Zeichen lang, deshalb ggf. " " nehmen
				dataDisc.Title = " ";
			}
			else
			{
				dataDisc.Title = sTitle;
			}
			
			//Hinzufügen
			Folder folder = dataDisc.RootFolder;
			// Fills the disc's root folder with the contents of folderURI, not the folder itself,
			// so its files and subfolders sit at the top level of the disc.
			enumerateFolders(folderURI, folder);

			DiscWriter writer = new DiscWriter(dataDiscProject);
			// The caller's handler is attached before Write, so progress that Write reports
			// reaches the caller.
			writer.ProgressCallback += writerCallback;
			writer.FinalizePolicy = true;
			writer.Write();
		}

		/// <summary>
		/// Dateien einer Peru-Ordnerstruktur in einen Adav-Ordner einfügen
		/// </summary>
		/// <param name="folderURI">Peru-Ordner</param>
		/// <param name="rootFolder">Adav-Ordner</param>
		private void enumerateFolders(global::Peru.Uri folderURI, Folder rootFolder)
		{
			global::Peru.FileObjectCursor cursor = global::Peru.FileSystemManager.CreateVirtualFolderContentsCursor(folderURI);
			// When no cursor can be created, the ADAV folder is left empty and the burn continues
			// without error.
			if (cursor == null)
			{
				return;
			}

			while (cursor.Next())
			{
				if (cursor.IsFile())
				{
					global::Peru.Uri uri = cursor.GetURI();
					rootFolder.AddFile(global::Peru.Pathes.UriToNativePath(uri), uri.Filename);
				}
				else
				{
					global::Peru.Uri uri = cursor.GetURI();

					string foldername = uri.ToString();
					if (foldername.EndsWith("/"))
					{
						foldername = foldername.Remove(foldername.Length - 1);
					}
					int p = foldername.LastIndexOf("/") + 1;
					string fn = foldername.Substring(p);

					// Recurses once per subfolder, so the call depth equals the nesting depth of
					// the source tree.
					enumerateFolders(uri, rootFolder.CreateFolder(fn));
				}
			}
		}

		public static global::Adav2.Interop.Types.MediumType[] GetBurnBlurayTypes()
		{
			return new global::Adav2.Interop.Types.MediumType[] { 
				global::Adav2.Interop.Types.MediumType.mtBluRayROM,
				global::Adav2.Interop.Types.MediumType.mtBluRayR,
			};
		}

		public static global::Adav2.Interop.Types.MediumType[] GetBurnDVDTypes()
		{
			return new global::Adav2.Interop.Types.MediumType[] { 
				global::Adav2.Interop.Types.MediumType.mtDVDROM,
				global::Adav2.Interop.Types.MediumType.mtDVDR,
				global::Adav2.Interop.Types.MediumType.mtDVDPlusR,
				global::Adav2.Interop.Types.MediumType.mtDVDPlusRDL, 
				global::Adav2.Interop.Types.MediumType.mtDVDRW,
				global::Adav2.Interop.Types.MediumType.mtDVDPlusRW,
				global::Adav2.Interop.Types.MediumType.mtDVDRAM,
				global::Adav2.Interop.Types.MediumType.mtHDDVDROM,
				global::Adav2.Interop.Types.MediumType.mtHDDVDR,
			};
		}

		/// <summary>
		/// Checks run in a fixed order: missing disc, then writability, then medium type. The first
		/// failure throws a plain Exception carrying its message.
		/// </summary>
		public static void CheckWritableDisc(Adav2.Interop.Drive selectedDrive, global::Adav2.Interop.Types.MediumType[] validTypes)
		{
			Disc disc = selectedDrive.Disc;

			if (disc == null)
			{
				throw new Exception("no disc in drive");
			}

			if (!disc.IsWritable)
			{
				throw new Exception("disc is not writable");
			}

			// LINQ's Contains on the array. The message says "dvd burning" whichever list was
			// passed.
			if (!validTypes.Contains(disc.MediumType))
			{
				throw new Exception("invalid disc type for dvd burning: " + disc.MediumType.ToString());
			}
		}
	}
}
