/*
 * Keeps program-wide settings and provides folder helpers. Each flag or value is stored as
 * AppDomain data under an "AlleMex."-prefixed key, so any code in the same AppDomain sees what a
 * setter wrote. The Is* readers fall back to a default when a slot was never set. The directory
 * part picks a writable data folder and opens its permissions, creates folder chains, and moves
 * single files or whole trees. Failures are either reported through cErrore or swallowed.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security;
using System.Data;
using Microsoft.Win32;


namespace AlleMex
{
	/// <summary>
	/// Summary description for cGlobaleBase.
	/// </summary>
	internal class cGlobaleBase
	{
		/// <summary>
		/// Earliest date held here; it is also the starting value of Tempo until Inizio runs.
		/// </summary>
		internal static DateTime DataMinima=new DateTime(1800,1,1);

        /// <summary>
        /// Slot names for AppDomain SetData/GetData; a getter and its setter must use the same key
        /// to see each other's value.
        /// </summary>
        static private string ARCHIVIODOCUMENTALE = "AlleMex.ArchivioDocumentale";
        static private string ATTIVARE = "AlleMex.Attivare";
        static private string CAMPONONAGGIORNATO = "AlleMex.CampoNonAggiornato";
        static private string DB_READONLY = "AlleMex.DB_ReadOnly";
        static private string ENGLISH = "AlleMex.English";
        static private string EXEC_SCADUTO = "AlleMex.Exec_Scaduto";
        static private string IDNOMEPROGRAMMA = "AlleMex.IdNomeProgramma";
        static private string LOGGATO = "AlleMex.Loggato";
        static private string MANUTENZIONE = "AlleMex.Manutenzione";
        static private string NOMEPROGRAMMA = "AlleMex.NomeProgramma";
        static private string ONE_ONE = "AlleMex.One_One";
        static private string REGISTRARE = "AlleMex.Registrare";
        static private string PROGRAMMA_TRIAL = "AlleMex.ProgrammaTrial";
        static private string TABELLEPERVERIFICA = "AlleMex.cTabellePerVerificaModifica";
        static private string TABELLANONAGGIORNATA = "AlleMex.TabellaNonAggiornata";
        static private string TIPONONAGGIORNATO = "AlleMex.TipoNonAggiornato";

		/// <summary>
		/// Overwritten with the current time by Inizio.
		/// </summary>
		static private DateTime Tempo=DataMinima;

		#region Gestione Setting
		internal static void Attivare(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(ATTIVARE,Stato);

		}
		internal static void ArchivioDocumentale(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(ARCHIVIODOCUMENTALE,Stato);

		}
		
		
		
		internal static void Loggato(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(LOGGATO,Stato);

		}
		
		internal static void Trial(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(PROGRAMMA_TRIAL, Stato);
		}

		internal static void One_One(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(ONE_ONE,Stato);
		}
		
		internal static void Manutenzione(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(MANUTENZIONE, Stato);
		}
		
		internal static void DB_ReadOnly(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(DB_READONLY, Stato);
		}
		
		internal static void English(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(ENGLISH,Stato);
		}
		
		internal static void Exec_Scaduto(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(EXEC_SCADUTO,Stato);
		}
		
		internal static void Registrare(bool Stato)
		{
			AppDomain.CurrentDomain.SetData(REGISTRARE,Stato);
		}
		
		
		internal static string GetNomeProgramma()
		{
			// Returns null when SetNomeProgramma was never called, because casting null to string
			// does not throw.
			return (string)AppDomain.CurrentDomain.GetData(NOMEPROGRAMMA);
		}

		internal static int GetIdNomeProgramma()
		{
			// Checks for null first because unboxing null to int throws, so an unset id reads as
			// 0.
			if (AppDomain.CurrentDomain.GetData(IDNOMEPROGRAMMA)!= null)
				return (int)AppDomain.CurrentDomain.GetData(IDNOMEPROGRAMMA);
			else
				return 0;
		}
		
		internal static void SetIdNomeProgramma(int IdNomeProgramma)
		{
			AppDomain.CurrentDomain.SetData(IDNOMEPROGRAMMA,IdNomeProgramma);
		}
		
		/// <summary>
		/// Takes object, so GetNomeProgramma's string cast succeeds only if a string or null was
		/// stored here.
		/// </summary>
		internal static void SetNomeProgramma(object NomeProgramma)
		{
			AppDomain.CurrentDomain.SetData(NOMEPROGRAMMA,NomeProgramma);
		}

		internal static string GetCampoNonAggiornato()
		{
			return (string)AppDomain.CurrentDomain.GetData(CAMPONONAGGIORNATO);
		}
		internal static void SetCampoNonAggiornato(object Campo)
		{
			AppDomain.CurrentDomain.SetData(CAMPONONAGGIORNATO,Campo);
		}

		
		internal static string GetTabellaNonAggiornata()
		{
			return (string)AppDomain.CurrentDomain.GetData(TABELLANONAGGIORNATA);
		}
		internal static void SetTabellaNonAggiornata(object Tabella)
		{
			AppDomain.CurrentDomain.SetData(TABELLANONAGGIORNATA,Tabella);
		}

		internal static string GetTipoNonAggiornato()
		{
			return (string)AppDomain.CurrentDomain.GetData(TIPONONAGGIORNATO);
		}
		internal static void SetTipoNonAggiornato(object Tabella)
		{
			AppDomain.CurrentDomain.SetData(TIPONONAGGIORNATO, Tabella);
		}

		
		/// <summary>
		/// Returned untyped; the caller decides what the stored object is.
		/// </summary>
		internal static object GetTabellePerVerifica()
		{
			return AppDomain.CurrentDomain.GetData(TABELLEPERVERIFICA);
		}
		internal static void SetTabellePerVerifica(object Tabelle)
		{
			AppDomain.CurrentDomain.SetData(TABELLEPERVERIFICA,Tabelle);
		}
		
		internal static bool IsGestitoArchivioDocumentale()
		{
			// An unset slot holds null, and unboxing null to bool throws, so the catch turns
			// "never set" into false; the same pattern repeats in the readers below.
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(ARCHIVIODOCUMENTALE);
			}
			catch(Exception)
			{
				
				return false;
			}
		}
		
		internal static bool IsDaAttivare()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(ATTIVARE);
			}
			catch(Exception)
			{
				
				return false;
			}
		}
		
		internal static bool IsLoggato()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(LOGGATO);
			}
			catch(Exception)
			{
				
				return false;
			}
		}
		
		internal static bool IsTrial()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(PROGRAMMA_TRIAL);
			}
			catch(Exception)
			{
				// Unlike the other flags, an unset or non-bool trial slot counts as true, so the
				// program is treated as trial until Trial(false) is called.
				return true;
			}
		}

		internal static bool IsOneOne()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(ONE_ONE);
			}
			catch(Exception)
			{
				return false;
			}
		}
		
		internal static bool IsManutenzione()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(MANUTENZIONE);
			}
			catch(Exception)
			{
				return false;
			}
		}

		internal static bool IsEnglish()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(ENGLISH);
			}
			catch(Exception)
			{
				return false;
			}
		}

		

		internal static bool IsReadOnly()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(DB_READONLY);
			}
			catch(Exception)
			{
				return false;
			}
		}

		internal static bool IsScaduto()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(EXEC_SCADUTO);
			}
			catch(Exception)
			{
				return false;
			}
		}
		
		internal static bool IsRegistrare()
		{
			try
			{
				return (bool)AppDomain.CurrentDomain.GetData(REGISTRARE);
			}
			catch(Exception)
			{
				return false;
			}
		}

		internal static void Inizio()
		{
			Tempo=DateTime.Now;
		}
		
		internal static void Fine()
		{
		}
		#endregion Gestione Setting
		#region gestione Directory
		/// <summary>
		/// Returns the folder for data files. It uses CurrentDir if given, otherwise the process
		/// current directory. When no "&lt;exe&gt;.config" file sits beside the executable, it
		/// switches to a Data subfolder, creating it and opening its permissions. On any failure it
		/// shows error code 1 and returns null.
		/// </summary>
		internal static string GetDirectoryDataWritable(string CurrentDir = null)
		{
			try
			{
				string PathFile=Environment.CurrentDirectory;
				if(!string.IsNullOrEmpty(CurrentDir))
					PathFile=CurrentDir;
				
				// Example: with exe C:\App\x.exe, no C:\App\x.exe.config and current directory
				// C:\Work, the result is C:\Work\Data; with the config file present it stays
				// C:\Work.
				if(!File.Exists(Application.ExecutablePath + ".config"))
				{
					PathFile=PathFile + "\\Data";
					if(!Directory.Exists(PathFile))
						CreaDirectory(PathFile, false);
					// Runs even when the folder already existed, so the access rule is applied
					// again on every call made without a config file.
					SetPermissionsFullControl(PathFile);
				}
				
				
					
				return PathFile;
			}
			catch(Exception e)
			{
				cErrore.Errore("cGlobaleBase",1,e);
				return null;
			}
		}
		
		
		/// <summary>
		/// Adds an allow rule giving the built-in Users group full control, inherited by subfolders
		/// and files, then clears the folder's read-only attribute. Any failure is ignored and the
		/// folder keeps its current rights.
		/// </summary>
		internal static void SetPermissionsFullControl(string dirPath)
		{
			try
			{
				SecurityIdentifier everyoneSid = new SecurityIdentifier(
					WellKnownSidType.BuiltinUsersSid, null);
				DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
				WindowsIdentity.GetCurrent();
				DirectorySecurity dSecurity = dirInfo.GetAccessControl();
				dSecurity.AddAccessRule(new FileSystemAccessRule(everyoneSid, FileSystemRights.FullControl,
					InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, 
					PropagationFlags.None, AccessControlType.Allow));
				dirInfo.SetAccessControl(dSecurity);


				FileAttributes att = File.GetAttributes(dirPath);

				// Clears only the ReadOnly bit and keeps every other attribute as it was.
				File.SetAttributes(dirPath, att &~ FileAttributes.ReadOnly);
			}
            catch (Exception) { }
		}


		/// <summary>
		/// Builds &lt;Common Documents&gt;\&lt;CompanyName&gt;\&lt;ProductName&gt; from the
		/// machine-wide Shell Folders registry value and creates it if absent. It returns null on
		/// any error, including a missing registry key.
		/// </summary>
		private static string GetinternalDirectory()
		{
			try
			{
				string PathFile=(string)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders").GetValue("Common Documents");

				PathFile=PathFile + "\\" + Application.CompanyName + "\\" + Application.ProductName;

				if(!Directory.Exists(PathFile))
					Directory.CreateDirectory(PathFile);
			
				return PathFile;
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// With IsFile true, PathFile is a file path and only its parent folders are created, one
		/// level at a time; otherwise the whole path is created as a folder. Errors show code 2 and
		/// are not rethrown.
		/// </summary>
		internal static void CreaDirectory(string PathFile, bool IsFile)
		{
			try
			{
				
				if(IsFile)
				{
					string[] arrayPathFile=null;
					arrayPathFile=PathFile.Split('\\');
					string Path=arrayPathFile[0];
					// Stops before the last segment, the file name: for C:\A\B\f.txt the parts are
					// C:, A, B, f.txt, so C:\A and then C:\A\B are created.
					for(int i=1;i<arrayPathFile.Length-1;i++)
					{
						Path +="\\" + arrayPathFile[i];
						if(!Directory.Exists(Path))
							Directory.CreateDirectory(Path);
					}
				}
				else
				{
					Directory.CreateDirectory(PathFile);
				}
			}
			catch(Exception e)
			{
				cErrore.Errore("cGlobaleBase",2,e);
			}

		}

		/// <summary>
		/// Moves a tree depth-first: subfolders are handled by recursion before this folder's
		/// files, so the folder should be empty when the optional delete runs. Any exception ends
		/// the move without a message, and files already moved stay under PathNEW.
		/// </summary>
		internal static void MoveDirectory(string PathOLD, string PathNEW, bool CancellaCartella)
		{
			// A same-path request does nothing; the comparison is ordinal and case-sensitive.
			if(PathOLD==PathNEW)
				return;
			
			
			string[] ListaFile=null;
			string File="";
			string Nome="";

			try
			{
				// sposto dalla directory indicata tutti i file presenti
				foreach(string dirStr in Directory.GetDirectories(PathOLD))
				{
					// Keeps only the last segment so the subfolder can be rebuilt under both
					// roots, e.g. C:\Old\Sub gives Sub, moved from C:\Old\Sub to C:\New\Sub.
					Nome = dirStr.Substring(dirStr.LastIndexOf(@"\") + 1);
					MoveDirectory(PathOLD+"\\"+Nome,PathNEW+"\\"+Nome,CancellaCartella);
				}
				
				ListaFile = Directory.GetFiles(PathOLD);
				// The target folder is created only when there are files to move here; deeper
				// recursion creates parent folders as needed.
				if(ListaFile!=null && ListaFile.Length>0)
					if(!Directory.Exists(PathNEW))
						CreaDirectory(PathNEW,false);
				foreach(string fileStr in ListaFile)
				{
					File = fileStr.Substring(fileStr.LastIndexOf(@"\") + 1);
					System.IO.File.Move(PathOLD + @"\" + File, PathNEW + @"\" + File);
				}

				// Directory.Delete without the recursive flag throws on a non-empty folder, and
				// the catch swallows that.
				if(CancellaCartella)
					Directory.Delete(PathOLD);
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Creates the destination's parent folders, then moves the file. Equal paths return early,
		/// and any error, such as an existing destination file, is silently ignored.
		/// </summary>
		internal static void MoveFile(string PathFileOLD, string PathFileNEW)
		{
			try
			{
				if(PathFileOLD==PathFileNEW)
					return;

				CreaDirectory(PathFileNEW,true);
			
				System.IO.File.Move(PathFileOLD,PathFileNEW);
			}
			catch(Exception)
			{
			}
		}

		#endregion
	}
}
