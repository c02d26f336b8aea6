using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using dao;


namespace AlleMex.ObjectDBAccess
{
    #region Proprietà'/Metodi SHARED PROTECTED

    /// <summary>
    /// Every member is static. The three cache fields further down (ListaTabelle, ListaDRCampi,
    /// DRCampiDiTabella) are shared by all callers and describe whichever connection and table last
    /// filled them, so schema passes on different databases reuse the same lists.
    /// </summary>
    public static class DBObject_Utils
    {
        #region FACSIMILE STRINGHE DI CONNESSIONE

        // NB: questi facsimile funzionano sotto WINDOWS XP, per supportarli sotto VISTA BISOGNA INSTALLARE IL SEGUENTE DRIVER
        // http://www.microsoft.com/en-us/download/details.aspx?id=13255
        private const string StringaDiConnessioneFacSimile_Access4 = @"Provider = Microsoft.Jet.OLEDB.4.0; Data Source =| DataDirectory |\GeoLabOK.mdb";
        private const string StringaDiConnessioneFacSimile_Access12 = @"Provider = Microsoft.ACE.OLEDB.12.0; Data Source =| DataDirectory |\GeoLabOK.mdb";

        /// <summary>
        /// Connection string templates that SceltaArchivio starts from when the chosen file's
        /// engine differs from the one in cSetup.StringaDiConnessione. Only the Data Source
        /// (AttachDbFilename for the SQL Server template) is replaced by the chosen file, and every
        /// other setting in the template is kept.
        /// </summary>
        private const string StringaDiConnessioneFacSimile_SQLServerCE = "Data Source=|DataDirectory|\\PosturalCheck.sdf";

        //PER INSTALLARE SONO STATI SEGUITI I SEGUENTI LINK
        // http://www.microsoft.com/en-us/download/details.aspx?id=29062
        // https://msdn.microsoft.com/en-us/library/cc645925.aspx

        private const string StringaDiConnessioneFacSimile_SQLServer = @"Data Source=(LocalDB)\MSSQLLocalDB;AttachDbFilename=|DataDirectory|\InstanceDB.mdf;Integrated Security=True;Connect Timeout=30;MultipleActiveResultSets = true";

        #endregion

        #region METODI TRASVERSALI

        /// <summary>
        /// Copies each record into a new row of table, matching columns by the name the record
        /// reports for each position. table must already hold those columns: a name the table lacks
        /// makes that single assignment throw, and the value is dropped without any report.
        /// </summary>
        private static bool LoadDataTable( List<System.Data.IDataRecord> data, DataTable table )
        {
            DataRow row = null;
            try
            {
                // Records are copied in list order, so the rows appear in the table in the same
                // order as in data.
                foreach( System.Data.IDataRecord dr in data )
                {
                    row = table.NewRow();
                    for( int i = 0; i < dr.FieldCount; i++ )
                    {
                        try
                        {
                            // A null value from the record is stored as DBNull.Value, because
                            // DataRow cells hold DBNull rather than null for absent data.
                            row[dr.GetName( i )] = dr[i] ?? System.DBNull.Value;
                        }
                        catch( System.Exception )
                        { }
                    }
                    // The row is added even when some of its fields could not be set, so those
                    // cells keep the column defaults.
                    table.Rows.Add( row );
                }
                return true;
            }
            catch( System.Exception )
            {
                // Rows added before the failure stay in table; false only tells the caller that
                // the copy did not finish.
                return false;
            }
        }

        /// <summary>
        /// restituisce un valore Vero se l'oggetto passato come parametro è di tipo cancellazione non consentita per violazione di vincoli d'integrità.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        internal static bool ConflittoException( Exception e )
        {
            // Matching uses the exact runtime type, so a subclass of these provider exceptions is
            // not recognized. For OLE DB, both ErrorCode and HResult must equal the same fixed
            // value.
            if( e.GetType() == typeof( OleDbException ) && ( ( OleDbException )e ).ErrorCode == -2147467259 && ( ( OleDbException )e ).HResult == -2147467259 )
            { return true; }
            // For SQL Server Compact three codes must agree: ErrorCode, HResult and the engine's
            // NativeError. If any one of them differs, this branch fails and the next test runs.
            if( e.GetType() == typeof( SqlCeException ) &&
                ( ( SqlCeException )e ).ErrorCode == -2147467259 &&
                ( ( SqlCeException )e ).HResult == -2147217873 &&
                ( ( SqlCeException )e ).NativeError == 25016 )
            { return true; }
            // A SqlException is recognized on ErrorCode alone, so any SqlException carrying that
            // code counts as a conflict here, whatever its SQL error number.
            if( e.GetType() == typeof( SqlException ) && ( ( SqlException )e ).ErrorCode == -2147467259 )
            { return true; }
            // Every other exception type returns false.
            return false;
        }

        #endregion

        #region METODI PER GENERALI

        /// <summary>
        /// Nel caso in cui il database non esista viene creato il database specificato.
        /// </summary>
        /// <returns></returns>
        public static bool CreaAggiornaDatabase( string StringaDiConnessione, string Prefisso )
        {
            // An exception escaping the engine helpers or the table pass is swallowed here and
            // becomes false, with no log entry from this method itself.
            try
            {
                // The engine is chosen from the connection string alone; SQLServer and
                // SQLServer_File share one path.
                var TipoDB = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
                // Each engine helper creates the file when it is absent and already runs
                // CreaAggiornaTabelle itself. The call after this switch then runs the same table
                // pass a second time on the same connection.
                switch( TipoDB )
                {
                    case cTipoDatabase.eTipoDatabase.Access:
                        if( !CreaAggiornaDatabase_Access( StringaDiConnessione, Prefisso ) )
                        { return false; }
                        break;
                    case cTipoDatabase.eTipoDatabase.SQLServer:
                    case cTipoDatabase.eTipoDatabase.SQLServer_File:
                        if( !CreaAggiornaDatabase_SqlServer( StringaDiConnessione, Prefisso ) )
                        { return false; }
                        break;
                    case cTipoDatabase.eTipoDatabase.SQLServerCE:
                        if( !CreaAggiornaDatabase_SqlServerCE( StringaDiConnessione, Prefisso ) )
                        { return false; }
                        break;
                    // An engine value with no branch is reported through cSetup, and nothing is
                    // created.
                    default:
                        cSetup.AddErrore( "Errore in CreaAggiornaDatabase().\nDatabase:" + TipoDB.ToString() + " non definito" );
                        return false;
                }
                // CREA/AGGIORNA STRUTTURA DELLE TABELLE PER OGNI OGGETTO PER IL QUALE HA ATTRIBUTI CustomAttribute
                // e inserisce valori in tabelle.
                if( !CreaAggiornaTabelle( StringaDiConnessione, Prefisso ) )
                { return false; }
                return true;
            }
            catch( System.Exception )
            { return false; }
        }

        /// <summary>
        /// Nel caso in cui il database non esista viene creato il database chiedendo il percorso e il nome del database access da creare.
        /// </summary>
        /// <returns></returns>
        public static bool CreaDatabase()
        {
            try
            {
                // Both strings start empty and are filled by SceltaArchivio through ref.
                string StringaDiConnessione = "";
                string NomeArchivio = "";
                // All three file types are offered. The dialog does not require the file to exist,
                // so the user can type a new name here. Cancelling returns false before anything
                // is created.
                if( !SceltaArchivio( ref StringaDiConnessione, ref NomeArchivio, true, true, true ) )
                { return false; }
                // The new database gets its tables with no name prefix.
                if( !CreaAggiornaDatabase( StringaDiConnessione, "" ) )
                { return false; }
                return true;
            }
            catch( System.Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Nel caso in cui il database non esista viene creato il database specificato.
        /// </summary>
        /// <returns></returns>
        internal static bool CreaDatabase( string StringaDiConnessione, string Prefisso )
        {
            switch( cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione ) )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return CreaDatabase_Access( StringaDiConnessione, Prefisso );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return CreaDatabase_SqlServerCE( StringaDiConnessione, Prefisso );
                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    return CreaDatabase_SqlServer( StringaDiConnessione, Prefisso );
                // An unrecognized engine returns true without creating anything, unlike the other
                // dispatchers in this class, which report an error and return false.
                default:
                    return true;
            }
        }

        /// <summary>
        /// CREAZIONE NUOVO DATABASE ACCESS
        /// </summary>
        /// <returns></returns>
        private static bool CreaDatabase_Access( string StringaDiConnessione, string Prefisso )
        {
            try
            {
                // The file path is the OLE DB Data Source, read through GetNomeDBDaStringa.
                string NomeDBAccess = GetNomeDBDaStringa( StringaDiConnessione );
                // An existing file is left untouched and counts as success; its contents are not
                // checked.
                if( !System.IO.File.Exists( NomeDBAccess ) )
                {
                    // Creazione da anteporre SOLO se vuoi creare Nuovo database.
                    DBEngine engine = new DBEngine();
                    // DAO's DBEngine writes an empty database file with a fixed locale string. The
                    // returned handle is closed at once because only the file is needed here.
                    var db = engine.CreateDatabase( NomeDBAccess, ";langid=0x0409;cp=1252;country=0" );
                    db.Close();
                    // FINE SEQUENZA CREAZIONE. 
                }
                return true;
            }
            catch( System.Exception e )
            {
                // Failures are logged at Debug level only, while the SQL creation methods below
                // log at Critici.
                cSetup.Errore( "DBObject_Utils", 2, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
        }

        /// <summary>
        /// The file must exist before CreaAggiornaTabelle runs, because the table pass opens
        /// connections to it; a failed creation stops here with false.
        /// </summary>
        private static bool CreaAggiornaDatabase_Access( string StringaDiConnessione, string Prefisso )
        {
            if( !CreaDatabase_Access( StringaDiConnessione, Prefisso ) )
            { return false; }
            // CREA/AGGIORNA STRUTTURA DELLE TABELLE PER OGNI OGGETTO PER IL QUALE HA ATTRIBUTI CustomAttribute  e
            // inserisce valori in tabelle.
            if( !CreaAggiornaTabelle( StringaDiConnessione, Prefisso ) )
            { return false; }
            return true;
        }

        /// <summary>
        /// Same two steps as the Access variant: create the .sdf file when it is absent, then
        /// create or update the tables of every DBObject class.
        /// </summary>
        private static bool CreaAggiornaDatabase_SqlServerCE( string StringaDiConnessione, string Prefisso )
        {
            if( !CreaDatabase_SqlServerCE( StringaDiConnessione, Prefisso ) )
            { return false; }
            // CREA/AGGIORNA STRUTTURA DELLE TABELLE PER OGNI OGGETTO PER IL QUALE HA ATTRIBUTI CustomAttribute  e
            // inserisce valori in tabelle.
            if( !CreaAggiornaTabelle( StringaDiConnessione, Prefisso ) )
            { return false; }
            return true;
        }

        private static bool CreaDatabase_SqlServerCE( string StringaDiConnessione, string Prefisso )
        {
            try
            {
                // Only the Data Source key of the string is read, to test whether the .sdf file is
                // already on disk.
                var SB = new SqlConnectionStringBuilder( StringaDiConnessione );
                if( !File.Exists( SB.DataSource ) )
                {
                    // SqlCeEngine creates the file named in the same connection string. An
                    // existing file skips this step and counts as success.
                    var engine = new SqlCeEngine( StringaDiConnessione );
                    engine.CreateDatabase();
                }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 3, e.Message, eTipoMessaggi.Critici );
                return false;
            }
        }

        /// <summary>
        /// Creates the .mdf through LocalDB's master database when it is absent, then runs the
        /// table pass on the attached file.
        /// </summary>
        private static bool CreaAggiornaDatabase_SqlServer( string StringaDiConnessione, string Prefisso )
        {
            if( !CreaDatabase_SqlServer( StringaDiConnessione, Prefisso ) )
            { return false; }
            // CREA/AGGIORNA STRUTTURA DELLE TABELLE PER OGNI OGGETTO PER IL QUALE HA ATTRIBUTI CustomAttribute  e
            // inserisce valori in tabelle.
            if( !CreaAggiornaTabelle( StringaDiConnessione, Prefisso ) )
            { return false; }
            return true;
        }

        private static bool CreaDatabase_SqlServer( string StringaDiConnessione, string Prefisso )
        {
            string Percorso = "";
            string NomeDB = "";
            DB_AccessBase DB = null;
            try
            {
                var SB = new SqlConnectionStringBuilder( StringaDiConnessione );
                // The file to create is the AttachDbFilename of the string. A file already on disk
                // means success without contacting the server.
                var f = SB.AttachDBFilename;
                if( !File.Exists( f ) )
                {
                    // The path is split at the last backslash. For C:\Dati\Archivio.mdf, Percorso
                    // is C:\Dati and NomeDB first becomes Archivio.mdf, then Archivio once the
                    // extension is cut at the last dot.
                    Percorso = f.Substring( 0, f.LastIndexOf( '\\' ) );
                    NomeDB = f.Substring( f.LastIndexOf( '\\' ) + 1 );
                    // A name with no dot, or a path with no backslash, makes LastIndexOf return -1
                    // and Substring throw; the catch logs it and returns false.
                    NomeDB = NomeDB.Substring( 0, NomeDB.LastIndexOf( '.' ) );
                    // Creazione da anteporre SOLO se vuoi creare Nuovo database.
                    DB = new DB_AccessBase( "Data Source=(LocalDB)\\MSSQLLocalDB;Initial Catalog=master;Integrated Security=True", eTipoMessaggi.Nessuno );
                    // The statement runs against LocalDB's master catalog. The file's base name
                    // serves both as the database name and as the logical file name, and the data
                    // file is placed at the requested path.
                    string Sql = "CREATE Database [{0}] ON (Name= N'{1}', FileName='{2}\\{1}.mdf')";
                    // Closing brackets are doubled for the bracketed identifier and single quotes
                    // for the two string literals. With the example above the text becomes CREATE
                    // Database [Archivio] ON (Name= N'Archivio', FileName='C:\Dati\Archivio.mdf').
                    DB.Comando.CommandText = string.Format( Sql, NomeDB.Replace( "]", "]]" ), NomeDB.Replace( "'", "''" ), Percorso.Replace( "'", "''" ) );
                    // A failed command returns false; the finally block still disposes the master
                    // connection.
                    if( !DB.EseguiComando() )
                    { return false; }
                }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 4, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Existence is tested differently per engine. Access tries a SELECT on the table, and the
        /// two SQL engines look the name up in INFORMATION_SCHEMA.TABLES.
        /// </summary>
        internal static bool EsisteTabella( string StringaDiConnessione, string NomeTabella )
        {
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return EsisteTabella_Access( StringaDiConnessione, NomeTabella );
                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    return EsisteTabella_SqlServer( StringaDiConnessione, NomeTabella );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return EsisteTabella_SqlServerCE( StringaDiConnessione, NomeTabella );
                default:
                    cSetup.AddErrore( "Errore in EsisteTabella().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        /// <summary>
        /// Fills ListaCampi with column names through the string-list overloads. The list is passed
        /// on by ref because those private helpers declare it that way; the same instance is
        /// filled.
        /// </summary>
        internal static bool LeggiCampiDaTabella( string StringaDiConnessione, string NomeTabella, IList<string> ListaCampi )
        {
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return LeggiCampiDaTabella_Access( StringaDiConnessione, NomeTabella, ref ListaCampi );
                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    return LeggiCampiDaTabella_SqlServer( StringaDiConnessione, NomeTabella, ref ListaCampi );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return LeggiCampiDaTabella_SqlServerCE( StringaDiConnessione, NomeTabella, ref ListaCampi );
                default:
                    cSetup.AddErrore( "Errore in LeggiCampiDaTabella().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        /// <summary>
        /// Every branch refills ListaTabelle in place rather than replacing the reference. The
        /// Access reader clears it first, and the SQL readers clear it only when their query
        /// returns rows.
        /// </summary>
        internal static bool LeggiTabelle( string StringaDiConnessione, ref IList<string> ListaTabelle )
        {
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return LeggiTabelleDa_Access( StringaDiConnessione, ref ListaTabelle );
                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    return LeggiTabelleDa_SqlServer( StringaDiConnessione, ref ListaTabelle );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return LeggiTabelleDa_SqlServerCE( StringaDiConnessione, ref ListaTabelle );
                default:
                    cSetup.AddErrore( "Errore in LeggiTabelle().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        /// <summary>
        /// Creates a table that holds only an Id primary key; the mapped columns are added later by
        /// the column helpers.
        /// </summary>
        internal static bool CreaTabella( string StringaDiConnessione, string NomeTabella )
        {
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return CreaTabella_Access( StringaDiConnessione, NomeTabella );
                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    return CreaTabella_SqlServer( StringaDiConnessione, NomeTabella );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return CreaTabella_SqlServerCE( StringaDiConnessione, NomeTabella );
                default:
                    cSetup.AddErrore( "Errore in CreaTabella().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        /// <summary>
        /// Runs the per-type create-or-update pass with the verify flag off. The same three methods
        /// back IsAggiornataTabella with the flag on.
        /// </summary>
        internal static bool CreaAggiornaTabella( string StringaDiConnessione, Type Tipo, string Prefisso = "" )
        {
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return CreaAggiornaTabella_Access( StringaDiConnessione, Tipo, Prefisso, false );
                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    return CreaAggiornaTabellaSQLServer( StringaDiConnessione, Tipo, Prefisso, false );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return CreaAggiornaTabella_SqlServerCE( StringaDiConnessione, Tipo, Prefisso, false );
                default:
                    cSetup.AddErrore( "Errore in CreaAggiornaTabella().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        /// <summary>
        /// effettua la verifica della lista delle tabelle nel database e completa le tabelle dove trova differenze.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <returns></returns>
        private static bool CreaAggiornaTabelle( string StringaDiConnessione, string Prefisso )
        {
            try
            {
                // Refreshes the shared ListaTabelle first. CreaAggiornaTabella_Access reloads it
                // only when it is empty and would otherwise test table existence against a list
                // from an earlier connection.
                if( !LeggiTabelle( StringaDiConnessione, ref ListaTabelle ) )
                { return false; }
                // GetDBClass(false) supplies the DBObject types to map. The pass stops at the
                // first type that fails, and the types after it are left as they are.
                foreach( var CC in DBObject.GetDBClass( false ) )
                {
                    if( !CreaAggiornaTabella( StringaDiConnessione, CC, Prefisso ) )
                    {
                        cSetup.Errore( "DBObject_Utils", 5, "ERRORE nell'aggiornamento/creazione della tabella: '" + DBObject_Utils.GetNomeTabella( CC ) + "'", eTipoMessaggi.Critici );
                        return false;
                    }
                }
                return true;
            }
            catch( System.Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 6, e.Message, eTipoMessaggi.Critici );
                return false;
            }
        }

        /// <summary>
        /// Reports whether NomeCampo is one of the columns that Tipo itself maps. The answer is
        /// judged from field attributes by reflection, not from the database schema.
        /// </summary>
        private static bool IsCampoInTabella_Access( string StringaDiConnessione, Type Tipo, string NomeCampo, string Prefisso = "" )
        {
            try
            {
                var NomeTabella = Prefisso + DBObject_Utils.GetNomeTabella( Tipo );
                // Only fields carrying a Campo or Relazione attribute are scanned, and
                // DBObject.IsValidoAttributo further filters them against Tipo.
                var FIArray = GetCampiRelazioni( Tipo, eTipoFieldInfo.ALL_CUSTOM );
                foreach( FieldInfo FI in FIArray )
                {
                    if( DBObject.IsValidoAttributo( FI, Tipo ) )
                    {
                        var Attributes = FI.GetCustomAttributes( false );
                        object Att = null;
                        var NomeCampoTrovato = "";

                        // The column name comes from the Campo attribute, or from the first link's
                        // source field for 1:1 and N:1 relations. The order of these tests decides
                        // which applies when a field carries several.
                        if( ( Att = DBObject.ContieneTipo( Attributes, typeof( CampoAttribute ) ) ) != null )
                        { NomeCampoTrovato = ( ( CampoAttribute )Att ).NomeCampo; }
                        else if( ( Att = DBObject.ContieneTipo( Attributes, typeof( Relazione1_1Attribute ) ) ) != null )
                        { NomeCampoTrovato = ( string )( ( Relazione1_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente; }
                        else if( ( Att = DBObject.ContieneTipo( Attributes, typeof( RelazioneN_1Attribute ) ) ) != null )
                        { NomeCampoTrovato = ( string )( ( RelazioneN_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente; }
                        else if( ( Att = DBObject.ContieneTipo( Attributes, typeof( RelazioneN_MAttribute ) ) ) != null )
                        {
                            // NECESSARIO INIZIALIZZARE PER POTER FARE IL CONTROLLO SUCCESSIVO
                            if( !( ( RelazioneN_MAttribute )Att ).InizializzataRelazione( StringaDiConnessione, Tipo ) )
                            { return false; }
                            // An N:M relation maps no column in this table, so once its
                            // initialisation succeeds the field is skipped. A failed
                            // initialisation aborts the whole search with false.
                            continue;
                        }
                        else
                        { continue; }

                        // The comparison is exact and case-sensitive, unlike the table checks
                        // elsewhere in this class, which compare upper-cased names.
                        if( NomeCampo == NomeCampoTrovato )
                        { return true; }
                    }
                }
                // Reaching the end logs an error even when the caller is only probing one level of
                // a class hierarchy, as GetNomeTabellaInLista_Access does for every class it
                // tries.
                cSetup.AddErrore( "Errore in IsCampoInTabellaAccess().\nCampo:" + NomeCampo + " non trovato in Tabella:" + DBObject_Utils.GetNomeTabella( Tipo ) );
                return false;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 7, e.Message, eTipoMessaggi.Critici );
                return false;
            }
        }


        /// <summary>
        /// METODO GENERICO CHE RESTITUISCE IL NOME DELLA TABELLA DENTRO LA LISTA CHE CONTIENE IL CAMPO RICHIESTO
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="Tipo"></param>
        /// <param name="NomeCampo"></param>
        /// <returns></returns>
        internal static string GetNomeTabellaInLista( string StringaDiConnessione, Type Tipo, string NomeCampo, string Prefisso = "" )
        {
            // Every engine uses the _Access variant, which resolves the table from class
            // attributes by reflection rather than from the database schema.
            return GetNomeTabellaInLista_Access( StringaDiConnessione, Tipo, NomeCampo, Prefisso );
        }

        private static string GetNomeTabellaInLista_Access( string StringaDiConnessione, Type Tipo, string NomeCampo, string Prefisso = "" )
        {
            try
            {
                // Returns an empty string at once unless DB_Access.IsDerivatoDa accepts Tipo
                // against DBObject.
                if( !DB_Access.IsDerivatoDa( typeof( DBObject ), Tipo ) )
                { return ""; }

                // Walks from Tipo up through its base types toward DBObject and stops at the first
                // class for which IsCampoInTabella_Access accepts the field.
                while( Tipo != typeof( DBObject ) )
                {
                    // The returned name is the plain Tabella attribute name, without Prefisso,
                    // even though Prefisso is passed to the check.
                    if( IsCampoInTabella_Access( StringaDiConnessione, Tipo, NomeCampo, Prefisso ) )
                    { return DBObject_Utils.GetNomeTabella( Tipo ); }

                    Tipo = Tipo.BaseType;
                }
                // Reaching DBObject without a match yields an empty string.
                return "";
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 8, e.Message, eTipoMessaggi.Critici );
                return "";
            }
        }

        /// <summary>
        /// viene restitutita la lista dei tipi di ogni relazione di un oggetto.
        /// </summary>
        /// <param name="Tipo"></param>
        /// <param name="TipoRelazione"></param>
        /// <returns></returns>
        internal static List<cInfoRelazione> GetRelazioni( Type Tipo, eTipoRelazione TipoRelazione )
        {
            try
            {
                // F collects class-level relation attributes first and field-level ones after
                // them, so callers see them in that order.
                var F = new List<cInfoRelazione>();
                var Attributi = Tipo.GetCustomAttributes( false );
                bool b;

                // TipoRelazione is a flag set. Each test ANDs it with one relation kind and also
                // requires the attribute's exact type, so subclasses of the relation attributes
                // are not picked up.
                foreach( Attribute Att in Attributi )
                {
                    b = false;
                    if( ( TipoRelazione & eTipoRelazione.TR_1_1 ) != 0 && Att.GetType() == typeof( Relazione1_1Attribute ) )
                    { b = true; }
                    else
                    {
                        if( ( TipoRelazione & eTipoRelazione.TR_1_N ) != 0 && Att.GetType() == typeof( Relazione1_NAttribute ) )
                        { b = true; }
                        else if( ( TipoRelazione & eTipoRelazione.TR_N_1 ) != 0 && Att.GetType() == typeof( RelazioneN_1Attribute ) )
                        { b = true; }
                        else if( ( TipoRelazione & eTipoRelazione.TR_N_M ) != 0 && Att.GetType() == typeof( RelazioneN_MAttribute ) )
                        { b = true; }

                        // At class level, entries for 1:N, N:1 and N:M attributes are built from
                        // the attribute alone, with no field attached.
                        if( b )
                        { F.Add( new cInfoRelazione( ( RelazioneAttribute )Att ) ); }
                    }
                }

                // Field-level attributes are paired with their FieldInfo, which IsInRelazione
                // reads to get the field's declared type for 1:1 and N:1 relations.
                foreach( FieldInfo FI in DBObject.GetAttributi( Tipo ) )
                {
                    foreach( Attribute Att in FI.GetCustomAttributes( false ) )
                    {
                        b = false;
                        if( ( TipoRelazione & eTipoRelazione.TR_1_1 ) != 0 && Att.GetType() == typeof( Relazione1_1Attribute ) )
                        { b = true; }
                        else if( ( TipoRelazione & eTipoRelazione.TR_1_N ) != 0 && Att.GetType() == typeof( Relazione1_NAttribute ) )
                        { b = true; }
                        else if( ( TipoRelazione & eTipoRelazione.TR_N_1 ) != 0 && Att.GetType() == typeof( RelazioneN_1Attribute ) )
                        { b = true; }
                        else if( ( TipoRelazione & eTipoRelazione.TR_N_M ) != 0 && Att.GetType() == typeof( RelazioneN_MAttribute ) )
                        { b = true; }

                        if( b )
                        { F.Add( new cInfoRelazione( ( RelazioneAttribute )Att, FI ) ); }
                    }
                }
                return F;
            }
            catch( System.Exception e )
            {
                // On failure null comes back instead of a list, so callers test for null as well
                // as for an empty list.
                cSetup.Errore( "DBObject_Utils", 68, e.Message, eTipoMessaggi.Critici );
                return null;
            }
        }

        /// <summary>
        /// ritorna tue o false se l'oggetto sorgente ha, con la sua tipologia di relazione, collegato l'aggetto destinazione che è stato
        /// passato come parametro.
        /// </summary>
        /// <param name="TipoSorgente"></param>
        /// <param name="TipoDestinazione"></param>
        /// <param name="TipoRelazione"></param>
        /// <returns></returns>
        public static bool IsInRelazione( Type TipoSorgente, Type TipoDestinazione, eTipoRelazione TipoRelazione )
        {
            // Both types must strictly derive from DBObject. DBObject itself, or an unrelated
            // type, gives false before any attribute is read.
            if( !TipoSorgente.IsSubclassOf( typeof( DBObject ) ) ||
                !TipoDestinazione.IsSubclassOf( typeof( DBObject ) ) )
            { return false; }

            try
            {
                // Only relations of the requested kinds are fetched, so the kind tests below
                // repeat the filtering that GetRelazioni already applied.
                var F = GetRelazioni( TipoSorgente, TipoRelazione );
                if( F == null || F.Count == 0 )
                { return false; }

                RelazioneAttribute Rel;
                foreach( cInfoRelazione InfoRelazione in F )
                {
                    Rel = InfoRelazione.Relazione;
                    // For 1:1 and N:1 the target is the declared type of the relation field. It
                    // matches when TipoDestinazione equals that type or derives from it.
                    if( ( TipoRelazione & eTipoRelazione.TR_1_1 ) != 0 && Rel.GetType() == typeof( Relazione1_1Attribute ) )
                    {
                        if( TipoDestinazione.IsSubclassOf( InfoRelazione.InfoAttributo.FieldType ) ||
                            InfoRelazione.InfoAttributo.FieldType == TipoDestinazione )
                        { return true; }
                    }
                    else if( ( TipoRelazione & eTipoRelazione.TR_1_N ) != 0 && Rel.GetType() == typeof( Relazione1_NAttribute ) )
                    {
                        // For 1:N and N:M the target comes from the attribute's own
                        // TipoDestinazione, and a derived destination type also matches.
                        if( TipoDestinazione.IsSubclassOf( ( ( Relazione1_NAttribute )Rel ).TipoDestinazione ) ||
                            ( ( Relazione1_NAttribute )Rel ).TipoDestinazione == TipoDestinazione )
                        { return true; }
                    }
                    else if( ( TipoRelazione & eTipoRelazione.TR_N_1 ) != 0 && Rel.GetType() == typeof( RelazioneN_1Attribute ) )
                    {
                        if( TipoDestinazione.IsSubclassOf( InfoRelazione.InfoAttributo.FieldType ) ||
                            InfoRelazione.InfoAttributo.FieldType == TipoDestinazione )
                        { return true; }
                    }
                    else if( ( TipoRelazione & eTipoRelazione.TR_N_M ) != 0 && Rel.GetType() == typeof( RelazioneN_MAttribute ) )
                    {
                        if( TipoDestinazione.IsSubclassOf( ( ( RelazioneN_MAttribute )Rel ).TipoDestinazione ) ||
                            ( ( RelazioneN_MAttribute )Rel ).TipoDestinazione == TipoDestinazione )
                        { return true; }
                    }
                }
                // No relation of the requested kinds points at TipoDestinazione.
                return false;
            }
            catch( System.Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 69, e.Message, eTipoMessaggi.Critici );
                return false;
            }
        }

        #endregion

        #region METODI PER DATA BASE ACCESS

        /// <summary>
        /// Lists user tables through the OLE DB schema rowset. The restriction array leaves
        /// catalog, schema and name open and asks for TABLE_TYPE "TABLE", which keeps views and
        /// system tables out of the result.
        /// </summary>
        internal static bool LeggiTabelleDa_Access( string StringaDiConnessione, ref IList<string> ListaTabelle )
        {
            OleDbConnection DB = null;
            try
            {
                // The list is emptied before the connection is tried, so a failure leaves it empty
                // rather than holding names from an earlier database.
                ListaTabelle.Clear();
                DB = new OleDbConnection( StringaDiConnessione );
                DB.Open();

                var schemaTable = DB.GetOleDbSchemaTable( OleDbSchemaGuid.Tables,
                 new object[] { null, null, null, "TABLE" } );

                // Position 2 of a Tables schema row is TABLE_NAME.
                foreach( DataRow dr in schemaTable.Rows )
                { ListaTabelle.Add( dr.ItemArray[2].ToString() ); }
                return true;
            }
            catch( System.Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 9, e.ToString(), eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Close(); } }
        }

        /// <summary>
        /// Passing "Tabelle" selects the table listing; the table-name argument is read only for
        /// column listings.
        /// </summary>
        internal static bool LeggiTabelleDa_SqlServerCE( string StringaDiConnessione, ref IList<string> ListaTabelle )
        {
            return OggettiEsistenti_SqlServerCE( StringaDiConnessione, "Tabelle", null, ListaTabelle );
        }

        internal static bool LeggiTabelleDa_SqlServer( string StringaDiConnessione, ref IList<string> ListaTabelle )
        {
            return OggettiEsistenti_SqlServer( StringaDiConnessione, "Tabelle", null, ListaTabelle );
        }

        /// <summary>
        /// per Access svuota tutte le tabelle del database, per SQL Server CE crea il database indicato.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <returns></returns>
        public static bool RemoveTables( string StringaDiConnessione )
        {
            // No table is dropped here. Access tables are emptied row by row, SQL Server is
            // refused, and SQL Server Compact only calls SqlCeEngine.CreateDatabase on the given
            // string.
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    DB_AccessBase DB = null;
                    try
                    {
                        // The command wrapper is created before the tables are listed; the listing
                        // itself opens its own OLE DB connection.
                        DB = new DB_AccessBase( StringaDiConnessione, eTipoMessaggi.Nessuno );
                        IList<string> ListaTabelle = new List<string>();
                        if( !LeggiTabelleDa_Access( StringaDiConnessione, ref ListaTabelle ) )
                        { return false; }
                        foreach( var NomeTabella in ListaTabelle )
                        {
                            // Deletes run one table at a time with no enclosing transaction. The
                            // first failure returns false, and the tables emptied before it stay
                            // empty.
                            DB.Comando.CommandText = "DELETE FROM " + NomeTabella;
                            if( !DB.EseguiComando() )
                            { return false; }
                            // ChiudiComando is called between statements, before Comando is reused
                            // for the next table.
                            DB.ChiudiComando();
                        }
                        return true;
                    }
                    catch( Exception e )
                    {
                        cSetup.Errore( "DBObject_Utils", 10, e.ToString(), eTipoMessaggi.Debug );
                        return false;
                    }
                    finally { if( DB != null ) { DB.Dispose(); } }
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                    cSetup.AddErrore( "Errore in RemoveTables().\nNon Implementata per SQLServer" );
                    return false;
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    try
                    {
                        // The engine is built from the same connection string, so the file it
                        // works on is the Data Source named there.
                        var engine = new SqlCeEngine( StringaDiConnessione );
                        engine.CreateDatabase();
                        return true;
                    }
                    catch( Exception e )
                    {
                        cSetup.Errore( "DBObject_Utils", 11, e.ToString(), eTipoMessaggi.Debug );
                        return false;
                    }
                default:
                    cSetup.AddErrore( "Errore in RemoveTables().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        /// <summary>
        /// Same row-by-row emptying as the Access branch of RemoveTables, but the wrapper reports
        /// according to cSetup.TipoMessaggi instead of being silenced.
        /// </summary>
        private static bool ClearDatabase_Access( string StringaDiConnessione )
        {
            DB_AccessBase DB = null;
            try
            {
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                IList<string> ListaTabelle = new List<string>();
                if( !LeggiTabelleDa_Access( StringaDiConnessione, ref ListaTabelle ) )
                { return false; }
                foreach( var NomeTabella in ListaTabelle )
                {
                    DB.Comando.CommandText = "DELETE FROM " + NomeTabella;
                    if( !DB.EseguiComando() )
                    { return false; }
                    DB.ChiudiComando();
                }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 12, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Table names come from INFORMATION_SCHEMA.TABLES. That helper clears its list only when
        /// rows come back, so for a database with no tables ListaTabelle stays as created here,
        /// empty, and nothing is deleted.
        /// </summary>
        private static bool ClearDatabase_SqlServerCE( string StringaDiConnessione )
        {
            DB_AccessBase DB = null;
            try
            {
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                IList<string> ListaTabelle = new List<string>();
                if( !LeggiTabelleDa_SqlServerCE( StringaDiConnessione, ref ListaTabelle ) )
                { return false; }
                foreach( var NomeTabella in ListaTabelle )
                {
                    DB.Comando.CommandText = "DELETE FROM " + NomeTabella;
                    if( !DB.EseguiComando() )
                    { return false; }
                    DB.ChiudiComando();
                }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 13, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); DB = null; } }
        }

        private static bool ClearDatabase_SqlServer( string StringaDiConnessione )
        {
            DB_AccessBase DB = null;
            try
            {
                // Here the tables are listed before the wrapper is created, so a failed listing
                // never opens a connection for the deletes.
                IList<string> ListaTabelle = new List<string>();
                if( !LeggiTabelleDa_SqlServer( StringaDiConnessione, ref ListaTabelle ) )
                { return false; }
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                foreach( var NomeTabella in ListaTabelle )
                {
                    DB.Comando.CommandText = "DELETE FROM " + NomeTabella;
                    if( !DB.EseguiComando() )
                    { return false; }
                    DB.ChiudiComando();
                }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 14, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Unlike RemoveTables, this supports every engine. Each variant keeps the tables and their
        /// columns and removes only the rows.
        /// </summary>
        public static bool ClearDatabase( string StringaDiConnessione )
        {
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return ClearDatabase_Access( StringaDiConnessione );
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                    return ClearDatabase_SqlServer( StringaDiConnessione );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return ClearDatabase_SqlServerCE( StringaDiConnessione );
                default:
                    cSetup.AddErrore( "Errore in ClearDatabase().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        /// <summary>
        /// Shared cache of the table names of the database last listed. LeggiTabelle refreshes it
        /// at the start of CreaAggiornaTabelle and IsAggiornatoDatabase; CreaAggiornaTabella_Access
        /// fills it only when it is empty and appends each table it creates.
        /// </summary>
        private static IList<string> ListaTabelle = new List<string>();

        public static bool IsAggiornatoDatabase( string StringaDiConnessione, string Prefisso )
        {
            // RESET DATATABLE
            DRCampiDiTabella = "";
            // Clears the cached Access column rows, so VerificaCampo_Access rereads the schema
            // instead of reusing rows read from another database or from an earlier layout.
            ListaDRCampi.Clear();

            // Each branch only proves that the database is reachable or that its file exists; the
            // layout itself is compared after the switch.
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    OleDbConnection DB = null;
                    try
                    {
                        DB = new OleDbConnection( StringaDiConnessione );
                        try
                        {
                            // Opening and closing at once works as a reachability probe. The
                            // connection is not kept, because every later step opens its own.
                            DB.Open();
                            DB.Close();
                        }
                        catch( System.Exception e )
                        {
                            cSetup.Errore( "DBObject_Utils", 15, e.Message, eTipoMessaggi.Critici );
                            return false;
                        }
                    }
                    catch( Exception e )
                    {
                        // Reached when the constructor itself rejects the connection string, since
                        // the inner catch already handles failures of Open and Close.
                        if( DB != null && DB.State != ConnectionState.Closed )
                        { DB.Close(); }
                        cSetup.Errore( "DBObject_Utils", 16, e.Message, eTipoMessaggi.Critici );
                        return false;
                    }
                    break;
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                    try
                    {
                        var SB = new SqlConnectionStringBuilder( StringaDiConnessione );
                        var NomeArchivio = SB.AttachDBFilename;
                        // Only the AttachDbFilename file is checked on disk. A server database
                        // named by Initial Catalog alone has an empty file name, so it fails this
                        // check and is reported as not found.
                        if( !System.IO.File.Exists( NomeArchivio ) )
                        {
                            cSetup.AddErrore( "Errore in IsAggiornatoDatabase().\nDatabase:" + NomeArchivio + " non trovato" );
                            return false;
                        }
                    }
                    catch( System.Exception e )
                    {
                        cSetup.Errore( "DBObject_Utils", 17, e.ToString(), eTipoMessaggi.Debug );
                        return false;
                    }
                    break;
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    try
                    {
                        // SQL Server Compact strings are read with SqlConnectionStringBuilder for
                        // their Data Source. The file must already exist, because this method only
                        // checks and never creates.
                        var SB = new SqlConnectionStringBuilder( StringaDiConnessione );
                        var NomeArchivio = SB.DataSource;
                        if( !System.IO.File.Exists( NomeArchivio ) )
                        {
                            cSetup.AddErrore( "Errore in IsAggiornatoDatabase().\nDatabase:" + NomeArchivio + " non trovato" );
                            return false;
                        }
                    }
                    catch( Exception e )
                    {
                        cSetup.Errore( "DBObject_Utils", 18, e.ToString(), eTipoMessaggi.Critici );
                        return false;
                    }
                    break;
                default:
                    cSetup.AddErrore( "Errore in IsAggiornatoDatabase().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }

            // Refreshes the shared table list before the per-type checks, because the Access check
            // reads it.
            if( !LeggiTabelle( StringaDiConnessione, ref ListaTabelle ) )
            { return false; }

            // The verdict depends on the first outdated type, if there is one; see
            // IsAggiornateTabelle.
            return IsAggiornateTabelle( StringaDiConnessione, TipoDatabase, Prefisso );

        }

        private static bool IsAggiornateTabelle( string StringaDiConnessione, cTipoDatabase.eTipoDatabase TipoDatabase, string Prefisso )
        {
            // Checks every DBObject class in the order GetDBClass returns them and stops at the
            // first one whose table or columns differ. It records that type and its table name in
            // cGlobaleBase for the caller to report.
            foreach( var CC in DBObject.GetDBClass( false ) )
            {
                var NomeTabella = DBObject_Utils.GetNomeTabella( CC );
                if( string.IsNullOrEmpty( NomeTabella ) ) // NON ESISTE LA NOME TABELLA, QUINDI PUO' ESSERE DEFINITO IN UNA CLASSE BASE
                { continue; }

                // Verify mode never writes to the database: an absent table or column simply
                // yields false.
                if( !IsAggiornataTabella( StringaDiConnessione, TipoDatabase, CC, Prefisso ) )
                {
                    cGlobaleBase.SetTipoNonAggiornato( CC.Name );
                    cGlobaleBase.SetTabellaNonAggiornata( NomeTabella );
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verify-only form of CreaAggiornaTabella. The last argument, true, makes each per-engine
        /// method return false at the first difference instead of creating or altering anything.
        /// </summary>
        internal static bool IsAggiornataTabella( string StringaDiConnessione, cTipoDatabase.eTipoDatabase TipoDatabase, Type Tipo, string Prefisso = "" )
        {
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return CreaAggiornaTabella_Access( StringaDiConnessione, Tipo, Prefisso, true );
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                    return CreaAggiornaTabellaSQLServer( StringaDiConnessione, Tipo, Prefisso, true );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return CreaAggiornaTabella_SqlServerCE( StringaDiConnessione, Tipo, Prefisso, true );
                default:
                    cSetup.AddErrore( "Errore in IsAggiornatoTabella().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        // INFORMATION DI UNA COLONNA
        internal enum eTipoDataRow
        {
            /// <summary>
            /// Positions in an OLE DB Columns schema row, used as ItemArray and indexer offsets.
            /// COLUMN_NAME is at 3, DATA_TYPE at 11 and CHARACTER_MAXIMUM_LENGTH at 13, each
            /// written as the previous zero-based position plus one.
            /// </summary>
            Nome = 2 + 1, // COLUMN_NAME
            Tipo = 10 + 1, // DATA_TYPE
            MaxLength = 12 + 1, // CHARACTER_MAXIMUM_LENGTH
        }

        /// <summary>
        /// Cached schema rows of the Access table named in DRCampiDiTabella. VerificaCampo_Access
        /// rereads them only when asked about another table or when the cache is empty, so a run of
        /// checks on one table costs a single schema query.
        /// </summary>
        private static IList<DataRow> ListaDRCampi = new List<DataRow>();
        /// <summary>
        /// Name of the table whose rows ListaDRCampi holds; an empty string means nothing is
        /// cached. Both fields are reset by IsAggiornatoDatabase and by any failed read.
        /// </summary>
        private static string DRCampiDiTabella = "";

        /// <summary>
        /// Fills the row cache for one table. The ref parameter shares its name with the static
        /// field, and VerificaCampo_Access passes that field itself, so these writes land in the
        /// cache.
        /// </summary>
        private static bool LeggiCampiDaTabella_Access( string StringaDiConnessione, string NomeTabella, ref IList<DataRow> ListaDRCampi )
        {
            OleDbConnection DB = null;
            try
            {
                DB = new OleDbConnection( StringaDiConnessione );
                DB.Open();

                // The third restriction is TABLE_NAME, so only columns of NomeTabella come back.
                // An unknown table yields no rows and an empty cache, and the method still returns
                // true.
                var schemaTable = DB.GetOleDbSchemaTable( OleDbSchemaGuid.Columns, new object[] { null, null, NomeTabella, null } );

                ListaDRCampi.Clear();
                foreach( DataRow dr in schemaTable.Rows )
                { ListaDRCampi.Add( dr ); }

                // The table name is recorded after the rows, so the cache and its name change
                // together; the catch clears both.
                DRCampiDiTabella = NomeTabella;

                return true;
            }
            catch( Exception e )
            {
                ListaDRCampi.Clear();
                DRCampiDiTabella = "";
                cSetup.Errore( "DBObject_Utils", 19, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Close(); } }
        }

        /// <summary>
        /// String-list overload that collects just the column names, taken from position 3 of each
        /// schema row.
        /// </summary>
        private static bool LeggiCampiDaTabella_Access( string StringaDiConnessione, string NomeTabella, ref IList<string> ListaCampi )
        {
            OleDbConnection DB = null;
            try
            {
                // The list is cleared before connecting, and again on failure, so the caller never
                // sees names left over from an earlier table.
                ListaCampi.Clear();

                DB = new OleDbConnection( StringaDiConnessione );
                DB.Open();

                var schemaTable = DB.GetOleDbSchemaTable( OleDbSchemaGuid.Columns,
                 new object[] { null, null, NomeTabella, null } );

                foreach( DataRow dr in schemaTable.Rows )
                {
                    ListaCampi.Add( dr.ItemArray[( int )eTipoDataRow.Nome].ToString() );
                }
                return true;
            }
            catch( System.Exception e )
            {
                ListaCampi.Clear();
                cSetup.Errore( "DBObject_Utils", 20, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Close(); } }
        }

        /// <summary>
        /// Column names come from INFORMATION_SCHEMA.COLUMNS filtered by TABLE_NAME. The list keeps
        /// its previous content when the table has no columns or does not exist.
        /// </summary>
        private static bool LeggiCampiDaTabella_SqlServerCE( string StringaDiConnessione, string NomeTabella, ref IList<string> ListaCampi )
        {
            return OggettiEsistenti_SqlServerCE( StringaDiConnessione, "Colonne", NomeTabella, ListaCampi );
        }

        /// <summary>
        /// SQL Server form of the same lookup, with the same rule for keeping the previous list
        /// content.
        /// </summary>
        private static bool LeggiCampiDaTabella_SqlServer( string StringaDiConnessione, string NomeTabella, ref IList<string> ListaCampi )
        {
            return OggettiEsistenti_SqlServer( StringaDiConnessione, "Colonne", NomeTabella, ListaCampi );
        }

        /// <summary>
        /// This can also alter an existing column. Each branch checks the column first and issues
        /// ADD or ALTER COLUMN accordingly.
        /// </summary>
        internal static bool AggiungeColonnaInTabella( string StringaDiConnessione, string NomeTabella, cColonna Colonna )
        {
            var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione );
            switch( TipoDatabase )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return CreaAggiornaColonnaInTabella_Access( StringaDiConnessione, NomeTabella, Colonna );
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                    return CreaAggiornaColonnaInTabella_SqlServer( StringaDiConnessione, NomeTabella, Colonna );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return CreaAggiornaColonnaInTabella_SqlServerCE( StringaDiConnessione, NomeTabella, Colonna );
                default:
                    cSetup.AddErrore( "Errore in AggiungeColonnaInTabella().\nDatabase:" + TipoDatabase.ToString() + " non definito" );
                    return false;
            }
        }

        private static bool CreaAggiornaColonnaInTabella_Access( string StringaDiConnessione, string NomeTabella, cColonna MyColonna )
        {
            DB_AccessBase DB = null;
            string NomeTipoDba = "";

            bool Esiste = false;
            bool Aggiornato = false;
            try
            {
                // VerificaCampo_Access fills Esiste and Aggiornato from the cached schema rows. A
                // failed check stops here without touching the table.
                if( !VerificaCampo_Access( StringaDiConnessione, NomeTabella, MyColonna, ref Esiste, ref Aggiornato ) )
                { return false; }

                // SE GIA' ESISTE ED E' STATO AGGIORNATO NON FA NIENTE.
                if( Esiste & Aggiornato )
                { return true; }

                // SE NON ESISTE LO AGGIUNGE CON NUOVA STRUTTURA.
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                // Column names are wrapped in backticks, while the table name is used as given.
                DB.Comando.CommandText = "ALTER TABLE " + NomeTabella;
                // An existing column is only retyped with ALTER COLUMN. Its nullability and
                // default stay as they are, because the NOT NULL clauses below apply only to new
                // columns.
                if( Esiste )
                { DB.Comando.CommandText += " ALTER COLUMN `" + MyColonna.Nome + "`"; }
                else
                { DB.Comando.CommandText += " ADD `" + MyColonna.Nome + "`"; }

                // GetDBType_Access returns its type with a leading space, so the text gets two
                // spaces here. For example, a new Int32 column Eta with NotNull set gives ALTER
                // TABLE T ADD `Eta`  Integer NOT NULL DEFAULT 0.
                NomeTipoDba = GetDBType_Access( MyColonna.Tipo, MyColonna.Size );
                DB.Comando.CommandText += " " + NomeTipoDba;

                if( !Esiste )
                {
                    // A column named exactly Id becomes the primary key. DEFAULT 0 gives rows
                    // already in the table a value for the new NOT NULL column.
                    if( MyColonna.Nome == "Id" )
                    {
                        DB.Comando.CommandText += " NOT NULL DEFAULT 0 PRIMARY KEY";
                    }
                    else if( MyColonna.NotNull )
                    { DB.Comando.CommandText += " NOT NULL DEFAULT 0"; }
                }
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 22, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Crea le tabelle e le aggiorna nel caso di variazioni di campi.
        /// </summary>
        /// <param name="Tipo"></param>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="SoloVerifica"></param>
        /// <returns></returns>
        private static bool CreaAggiornaTabella_Access( string StringaDiConnessione, Type Tipo, string Prefisso = "", bool SoloVerifica = false )
        {
            string NomeTabella = "";
            bool EsisteTabella = false;
            try
            {
                // The physical table name is Prefisso followed by the Tabella attribute name; for
                // example, prefix Tmp_ and table Clienti give Tmp_Clienti.
                NomeTabella = Prefisso + GetNomeTabella( Tipo );

                // The shared list is read only when it is empty. Callers refresh it with
                // LeggiTabelle first, so within one pass every type reuses a single listing.
                if( ListaTabelle.Count == 0 )
                {
                    if( !LeggiTabelleDa_Access( StringaDiConnessione, ref ListaTabelle ) )
                    { return false; }
                }

                foreach( var NT in ListaTabelle )
                {
                    // Names are compared upper-cased, so Clienti and CLIENTI count as the same
                    // table.
                    if( NT.ToUpper() == NomeTabella.ToUpper() )
                    {
                        EsisteTabella = true;
                        break;
                    }
                }

                if( !EsisteTabella )
                {
                    // In verify mode an absent table is itself the difference, so no column checks
                    // follow.
                    if( SoloVerifica )
                    { return false; }
                    if( !CreaTabella_Access( StringaDiConnessione, NomeTabella ) )
                    { return false; }
                    // The new name is appended, so later types in the same pass that share this
                    // table do not try to create it again.
                    ListaTabelle.Add( NomeTabella );
                }

                var FIArray = GetCampiRelazioni( Tipo, eTipoFieldInfo.ALL_CUSTOM );
                foreach( FieldInfo FI in FIArray )
                {
                    // Fields that IsValidoAttributo rejects for Tipo get no column at all.
                    if( DBObject.IsValidoAttributo( FI, Tipo ) )
                    {
                        object[] Attributes = FI.GetCustomAttributes( false );

                        object Att = null;
                        string NomeCampoCorretto = "";
                        bool NotNull = false;
                        Type TipoCampo = null;
                        short SizeCampo = 0;
                        // Field kinds are tested in the order Campo, 1:1, N:1, N:M. Relation
                        // columns hold the related record's Id, hence Int32, and are named after
                        // the first link's source field.
                        if( ( Att = DBObject.ContieneTipo( Attributes, typeof( CampoAttribute ) ) ) != null )
                        {
                            NomeCampoCorretto = ( ( CampoAttribute )Att ).NomeCampo;
                            TipoCampo = FI.FieldType;
                            SizeCampo = ( ( CampoAttribute )Att ).SizeCampo;
                            NotNull = ( ( CampoAttribute )Att ).NotNull;
                            if( TipoCampo == typeof( System.String ) && SizeCampo == 0 ) // CORREZIONE AUTOMATICA PER CAMPI 'string' senza campi SizeCampo definito.
                            { SizeCampo = 255; }
                        }
                        else if( ( Att = DBObject.ContieneTipo( Attributes, typeof( Relazione1_1Attribute ) ) ) != null )
                        {
                            NomeCampoCorretto = ( string )( ( Relazione1_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente;
                            TipoCampo = typeof( System.Int32 );
                        }
                        else if( ( Att = DBObject.ContieneTipo( Attributes, typeof( RelazioneN_1Attribute ) ) ) != null )
                        {
                            NomeCampoCorretto = ( string )( ( RelazioneN_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente;
                            TipoCampo = typeof( System.Int32 );
                        }
                        else if( ( Att = DBObject.ContieneTipo( Attributes, typeof( RelazioneN_MAttribute ) ) ) != null )
                        {
                            // NECESSARIO INIZIALIZZARE PER POTER FARE IL CONTROLLO SUCCESSIVO
                            if( !( ( RelazioneN_MAttribute )Att ).InizializzataRelazione( StringaDiConnessione, Tipo ) )
                            { return false; }
                            // N:M relations get no column in this table, but their initialisation
                            // is still required, and a failed initialisation aborts the pass.
                            continue;
                        }
                        else
                        { continue; }

                        // Verify mode requires both presence and a matching type.
                        // VerificaCampo_Access reports an absent column with Aggiornato false, so
                        // that case fails the same way as a wrong type.
                        if( SoloVerifica )
                        {
                            bool Esiste = false;
                            bool Aggiornato = false;
                            if( !VerificaCampo_Access( StringaDiConnessione, NomeTabella, new cColonna( NomeCampoCorretto, TipoCampo,SizeCampo, NotNull ), ref Esiste, ref Aggiornato ) )
                            { return false; }
                            if( !Aggiornato )
                            { return false; }
                        }
                        else
                        {
                            // Outside verify mode each column is added or retyped at once, with
                            // one ALTER TABLE per column. The first failure is logged with the
                            // column's details and ends the pass.
                            if( !CreaAggiornaColonnaInTabella_Access( StringaDiConnessione, NomeTabella, new cColonna( NomeCampoCorretto, TipoCampo, SizeCampo, NotNull ) ) )
                            {
                                cSetup.Errore( "DBObject_Utils", 23, "ERRORE aggiunta colonna in tabella access:\nTabella: '" + NomeTabella + "'\nCampo: '" + NomeCampoCorretto + "'\nTipo Campo: '" + TipoCampo + "'\nSize Campo: '" + SizeCampo + "'", eTipoMessaggi.Critici );
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 24, e.Message, eTipoMessaggi.Critici );
                return false;
            }
        }

        /// <summary>
        /// Decides, from the cached Access schema, whether a column exists and whether its stored
        /// type satisfies Colonna. The return value only says that the check ran; the answer is in
        /// the two ref flags.
        /// </summary>
        private static bool VerificaCampo_Access( string StringaDiConnessione, string NomeTabella, cColonna Colonna, ref bool Esiste, ref bool Aggiornato )
        {
            try
            {
                // Both flags start false, so a column that is not found reports Esiste false and
                // Aggiornato false.
                Esiste = false;
                Aggiornato = false;

                // The cache is reread only when it belongs to another table or is empty. A failed
                // read leaves it empty, so the column is then reported as absent.
                if( DRCampiDiTabella != NomeTabella || ListaDRCampi.Count == 0 )
                { LeggiCampiDaTabella_Access( StringaDiConnessione, NomeTabella, ref ListaDRCampi ); }

                foreach( DataRow DR in ListaDRCampi )
                {
                    // Column names are matched case-insensitively.
                    if( ( ( string )DR["COLUMN_NAME"] ).ToUpper() == Colonna.Nome.ToUpper() )
                    {
                        Esiste = true;

                        // The stored DATA_TYPE is read as an OleDbType and compared with the OLE
                        // DB type that DB_AccessBase maps Colonna.Tipo to.
                        // CHARACTER_MAXIMUM_LENGTH is DBNull for non-text columns and then counts
                        // as 0.
                        OleDbType TipoAccess = ( OleDbType )DR[( int )eTipoDataRow.Tipo];
                        OleDbType TipoOle = DB_AccessBase.ConvertDbType_Type_To_Ole( Colonna.Tipo );
                        var MaxLunghezza = DR[( int )eTipoDataRow.MaxLength];
                        int LunghezzaStringa = System.Convert.IsDBNull( MaxLunghezza ) ? 0 : System.Convert.ToInt32( MaxLunghezza );

                        // Text columns are recognized by an OleDbType name containing CHAR, such
                        // as WChar or VarWChar, and are judged by length instead of by exact type.
                        if( TipoAccess.ToString().ToUpper().Contains( "CHAR" ) )
                        {
                            // SE SI TRATTA DI CAMPI STRINGA VERIFICA LA LUNGHEZZZA
                            if( TipoOle.ToString().ToUpper().Contains( "CHAR" ) )
                            {
                                // ACCESS GESTISCE CORRETTAMENTE CAMPI SINO A 255 CARATTERI
                                if( ( Colonna.Size > 255 && LunghezzaStringa == 0 ) || LunghezzaStringa >= Colonna.Size )
                                {
                                    // The column is up to date when its stored length already
                                    // covers the requested size, for example stored 100 against
                                    // Size 50. A requested Size above 255 is also accepted when
                                    // the stored column reports no maximum length. Stored 100
                                    // against Size 200 falls through as outdated.
                                    Aggiornato = true;
                                    break; // ESISTE ED AGGIORNATO
                                }
                            }
                            // ESISTE ED E' DA AGGIORNARE (NEL CASO IN CUI SI TRATTI DI STRINGHE O ALTRI TIPI CHE NON SIAMO QUELLI PREVISTI)
                            Aggiornato = false;
                            // A text column that the class now maps to a non-text type, or one
                            // that is too short, is reported as existing but outdated.
                            break;
                        }
                        else
                        {
                            // SE SONO UGUALI E' PERCHE' HANNO LO STESSO TIPO DI VARIABILE
                            if( TipoOle == TipoAccess )
                            {
                                // Non-text columns must match the mapped OleDbType exactly; any
                                // other stored type counts as outdated.
                                Aggiornato = true;
                                break; // ESISTE ED AGGIORNATO
                            }
                        }
                        // ESISTE ED E' DA AGGIORNARE (NEL CASO IN CUI SI TRATTI DI STRINGHE O ALTRI TIPI CHE NON SIAMO QUELLI PREVISTI)
                        Aggiornato = false;
                        break;
                    }
                }
                return true;
            }
            catch( Exception ex )
            {
                cSetup.Errore( "DBObject_Utils", 25, ex.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally
            {
                // This runs on every exit, including a column not found and an exception, so
                // cGlobaleBase records the column name whenever the check did not confirm it.
                if( !Aggiornato )
                { cGlobaleBase.SetCampoNonAggiornato( Colonna.Nome ); }
            }
        }

        /// <summary>
        /// Only presence is checked here. Aggiornato is never set to true, so a caller that tests
        /// both flags treats every existing column as still to be altered.
        /// </summary>
        private static bool VerificaCampo_SqlServerCE( string StringaDiConnessione, string NomeTabella, string NomeCampo, Type TipoCampo, int SizeCampo, ref bool Esiste, ref bool Aggiornato )
        {
            IList<string> ListaColonne = new List<string>();
            try
            {
                Esiste = false;
                Aggiornato = false;
                // Column names come from INFORMATION_SCHEMA.COLUMNS and are compared
                // case-insensitively.
                LeggiCampiDaTabella_SqlServerCE( StringaDiConnessione, NomeTabella, ref ListaColonne );
                foreach( var C in ListaColonne )
                {
                    if( C.ToUpper() == NomeCampo.ToUpper() )
                    {
                        Esiste = true;
                        break;
                    }
                }
                return true;
            }
            catch( Exception ex )
            {
                cSetup.Errore( "DBObject_Utils", 26, ex.Message, eTipoMessaggi.Critici );
                return false;
            }
        }

        /// <summary>
        /// Same presence-only test against SQL Server's INFORMATION_SCHEMA; Aggiornato stays false.
        /// </summary>
        private static bool VerificaCampo_SqlServer( string StringaDiConnessione, string NomeTabella, string NomeCampo, Type TipoCampo, int SizeCampo, ref bool Esiste, ref bool Aggiornato )
        {
            IList<string> ListaColonne = new List<string>();
            try
            {
                Esiste = false;
                Aggiornato = false;
                LeggiCampiDaTabella_SqlServer( StringaDiConnessione, NomeTabella, ref ListaColonne );
                foreach( var C in ListaColonne )
                {
                    if( C.ToUpper() == NomeCampo.ToUpper() )
                    {
                        Esiste = true;
                        break;
                    }
                }
                return true;
            }
            catch( Exception ex )
            {
                cSetup.Errore( "DBObject_Utils", 27, ex.Message, eTipoMessaggi.Critici );
                return false;
            }
        }

        /// <summary>
        /// Se non esiste il campo viene aggiunto nella forma giusta
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="NomeTabella"></param>
        /// <param name="MyColonna"></param>
        /// <returns></returns>
        internal static bool CreaAggiornaColonnaInTabella( string StringaDiConnessione, string NomeTabella, cColonna MyColonna )
        {
            // Add-or-alter dispatcher for Access and SQL Server Compact. SQL Server strings return
            // false without running any statement, and so does an unrecognized engine.
            switch( cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione ) )
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return CreaAggiornaColonnaInTabella_Access( StringaDiConnessione, NomeTabella, MyColonna );
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return CreaAggiornaColonnaInTabella_SqlServerCE( StringaDiConnessione, NomeTabella, MyColonna );
                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    return false;
            }
            return false;
        }

        internal static bool CreaAggiornaColonnaInTabella_SqlServerCE( string StringaDiConnessione, string NomeTabella, cColonna MyColonna )
        {
            DB_AccessBase DB = null;
            string NomeTipoDba = "";

            bool Esiste = false;
            bool Aggiornato = false;
            try
            {
                // Because VerificaCampo_SqlServerCE never sets Aggiornato, the early return below
                // never fires, and an existing column is retyped with ALTER COLUMN each time.
                if( !VerificaCampo_SqlServerCE( StringaDiConnessione, NomeTabella, MyColonna.Nome, MyColonna.Tipo, MyColonna.Size, ref Esiste, ref Aggiornato ) )
                { return false; }

                // SE GIA' ESISTE ED E' STATO AGGIORNATO NON FA NIENTE.
                if( Esiste & Aggiornato )
                { return true; }

                // SE NON ESISTE LO AGGIUNGE CON NUOVA STRUTTURA.
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = "ALTER TABLE " + NomeTabella;
                // An existing column keeps its nullability; the NOT NULL and default clauses apply
                // only when the column is added.
                if( Esiste )
                { DB.Comando.CommandText += " ALTER COLUMN " + MyColonna.Nome; }
                else
                { DB.Comando.CommandText += " ADD " + MyColonna.Nome; }

                // GetDBType_SqlServerCE adds no leading space. For example, a new string column
                // Nome of size 80 without NotNull becomes ALTER TABLE T ADD Nome nvarchar(80).
                NomeTipoDba = GetDBType_SqlServerCE( MyColonna.Tipo, MyColonna.Size );
                DB.Comando.CommandText += " " + NomeTipoDba;

                // A new column named Id becomes the primary key, and DEFAULT 0 gives existing rows
                // a value for every NOT NULL column added here.
                if( !Esiste )
                {
                    if( MyColonna.Nome == "Id" )
                    { DB.Comando.CommandText += " NOT NULL DEFAULT 0 PRIMARY KEY"; }
                    else if( MyColonna.NotNull )
                    { DB.Comando.CommandText += " NOT NULL DEFAULT 0"; }
                }
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 28, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// SQL Server twin of the Compact method above, with the same flag behaviour coming from
        /// VerificaCampo_SqlServer; only the type names come from GetDBType_SqlServer.
        /// </summary>
        internal static bool CreaAggiornaColonnaInTabella_SqlServer( string StringaDiConnessione, string NomeTabella, cColonna MyColonna )
        {
            DB_AccessBase DB = null;
            string NomeTipoDba = "";

            bool Esiste = false;
            bool Aggiornato = false;
            try
            {
                if( !VerificaCampo_SqlServer( StringaDiConnessione, NomeTabella, MyColonna.Nome, MyColonna.Tipo, MyColonna.Size, ref Esiste, ref Aggiornato ) )
                { return false; }

                // SE GIA' ESISTE ED E' STATO AGGIORNATO NON FA NIENTE.
                if( Esiste & Aggiornato )
                { return true; }

                // SE NON ESISTE LO AGGIUNGE CON NUOVA STRUTTURA.
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = "ALTER TABLE " + NomeTabella;
                if( Esiste )
                { DB.Comando.CommandText += " ALTER COLUMN " + MyColonna.Nome; }
                else
                { DB.Comando.CommandText += " ADD " + MyColonna.Nome; }

                // For example, Double maps to Float, and a string of size 4000 or more maps to
                // ntext.
                NomeTipoDba = GetDBType_SqlServer( MyColonna.Tipo, MyColonna.Size );
                DB.Comando.CommandText += " " + NomeTipoDba;

                if( !Esiste )
                {
                    if( MyColonna.Nome == "Id" )
                    { DB.Comando.CommandText += " NOT NULL DEFAULT 0 PRIMARY KEY"; }
                    else if( MyColonna.NotNull )
                    { DB.Comando.CommandText += " NOT NULL DEFAULT 0"; }
                }
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 29, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// True only for string fields with a size from 1 to 255: 80 gives true, while 0 and 300
        /// give false. Every other field type gives false.
        /// </summary>
        private static bool IsEnableChangeSizeCampo( FieldInfo FI, int SizeCampo )
        {
            if( FI.FieldType == typeof( string ) )
            {
                if( SizeCampo != 0 && SizeCampo <= 255 )
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// viene modificata la colonna da NOT NULL a NULL
        /// </summary>
        /// <param name="pstrTableName"></param>
        /// <param name="pstrColumnName"></param>
        /// <param name="pstrDataType"></param>
        private static void SetColumnToNullable( string stringaDiConnessione, string pstrTableName, string pstrColumnName, string pstrDataType )
        {
            DB_AccessBase DB = null;
            try
            {
                DB = new DB_AccessBase( stringaDiConnessione, cSetup.TipoMessaggi );
                // Builds ALTER TABLE <table> ALTER COLUMN <column> <type> NULL. pstrDataType must
                // be a full type text such as nvarchar(50), because the column is redefined with
                // it.
                DB.Comando.CommandText = "ALTER TABLE " + pstrTableName + " ALTER COLUMN " + pstrColumnName + " " + pstrDataType + " NULL";
                // Both the command result and any exception are discarded, so the caller cannot
                // tell whether the change took place.
                DB.EseguiComando();
                return;
            }
            catch( Exception )
            {
                return;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// viene modificata la colonna da NULL a NOT NULL
        /// </summary>
        /// <param name="pstrTableName"></param>
        /// <param name="pstrColumnName"></param>
        /// <param name="pstrDataType"></param>
        private static void SetColumnToNOTNullable( string stringaDiConnessione, string pstrTableName, string pstrColumnName, string pstrDataType )
        {
            DB_AccessBase DB = null;
            try
            {
                DB = new DB_AccessBase( stringaDiConnessione, cSetup.TipoMessaggi );
                // Same statement, ending in NOT NULL; its outcome is discarded in the same way.
                DB.Comando.CommandText = "ALTER TABLE " + pstrTableName + " ALTER COLUMN " + pstrColumnName + " " + pstrDataType + " NOT NULL";
                DB.EseguiComando();
                return;
            }
            catch( Exception )
            {
                return;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        private static bool CreaTabella_SqlServer( string StringaDiConnessione, string NomeTabella )
        {
            DB_AccessBase DB = null;
            try
            {
                IList<string> ListaTabelle = new List<string>();
                // Existing tables are listed first, and a name already present counts as success
                // with nothing executed.
                if( !OggettiEsistenti_SqlServerCE( StringaDiConnessione, "Tabelle", "", ListaTabelle ) )
                { return false; }

                // The lookup is case-sensitive, so a table stored with different casing is not
                // found here.
                if( ListaTabelle.Contains( NomeTabella ) )
                { return true; }

                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = "CREATE TABLE " + NomeTabella;
                DB.Comando.CommandText += " ( ";
                var TipoCampo = typeof( System.Int32 );
                var NomeCampo = "Id";
                // The Id column takes GetDBType_SqlServer's name for Int32, which gives CREATE
                // TABLE T ( Id int NOT NULL DEFAULT 0 PRIMARY KEY ). An empty type name stops the
                // method before anything runs.
                string NomeTipoDb = GetDBType_SqlServer( TipoCampo, 0 );
                if( string.IsNullOrEmpty( NomeTipoDb ) )
                { return false; }
                DB.Comando.CommandText += NomeCampo + " " + NomeTipoDb;
                DB.Comando.CommandText += " NOT NULL DEFAULT 0 PRIMARY KEY";
                DB.Comando.CommandText += " )";
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 30, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally
            { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// restituisce il formato di database SQL definito nella tipologia di Variabile C# .NET
        /// </summary>
        /// <param name="Tipo"></param>
        /// <param name="SizeCampo"></param>
        /// <returns></returns>
        private static string GetDBType_SqlServer( Type Tipo, int SizeCampo )
        {
            // Maps a CLR type, by its Name, to a SQL Server column type. An unmapped type logs an
            // error and yields an empty string, which callers test with IsNullOrEmpty.
            string TypeDba = "";
            try
            {
                // Type.Name is the CLR name, so System.Boolean arrives as Boolean and
                // System.Drawing.Bitmap as Bitmap. Nullable types arrive as Nullable`1 and fall
                // through to default.
                switch( Tipo.Name )
                {
                    case "Bitmap":
                        TypeDba = "Image";
                        break;
                    case "bool":
                    case "Boolean":
                        TypeDba = "Bit";
                        break;
                    case "DateTime":
                        TypeDba = "Datetime";
                        break;
                    case "Double":
                        TypeDba = "Float";
                        break;
                    case "Image":
                        TypeDba = "Image";
                        break;
                    case "Int16":
                        TypeDba = "smallint";
                        break;
                    case "Int32":
                        TypeDba = "int";
                        break;
                    case "Int64":
                        TypeDba = "Bigint";
                        break;
                    case "Single":
                        TypeDba = "Real";
                        break;
                    case "string":
                    case "String":
                        // Strings under 4000 characters get nvarchar of exactly SizeCampo: 255
                        // gives nvarchar(255) and 3999 gives nvarchar(3999), while 4000 or more
                        // gives ntext.
                        if( SizeCampo < 4000 )
                        { TypeDba = "nvarchar(" + SizeCampo.ToString() + ")"; }
                        else
                        { TypeDba = "ntext"; }
                        break;
                    case "TimeSpan":
                        // TimeSpan is stored as SQL Server's time type, here and only here; the
                        // Access and Compact mappings use Datetime and float.
                        TypeDba = "time";
                        break;
                    default:
                        string M = "Il seguente tipo di dati non è previsto nella libreria: '" + Tipo.Name + "'";
                        M += "\rContattare l'autore per un aggiornamento";
                        cSetup.Errore( "DBObject_Utils", 31, M, eTipoMessaggi.Critici );
                        TypeDba = "";
                        break;
                }
                return TypeDba;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 32, e.Message, eTipoMessaggi.Critici );
                return "";
            }
        }

        /// <summary>
        /// Builds the whole table in one CREATE TABLE from every Campo, 1:1 and N:1 field of Tipo,
        /// in field order, with no key or NOT NULL clauses.
        /// </summary>
        private static bool CreaTabella_SqlServer( string StringaDiConnessione, Type Tipo, string Prefisso, IList<string> tabelleCreate )
        {
            DB_AccessBase DB = null;
            try
            {
                var FIArray = GetCampiRelazioni( Tipo, eTipoFieldInfo.ALL_CUSTOM );

                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );

                DB.Comando.CommandText = "CREATE TABLE " + Prefisso + GetNomeTabella( Tipo );
                DB.Comando.CommandText += " ( ";
                bool PrimoCampo = true;
                foreach( FieldInfo FI in FIArray )
                {
                    object[] Attributi = FI.GetCustomAttributes( false );
                    object Att;
                    // Each column starts as an unnamed, nullable, size-50 entry. Relation columns
                    // keep size 50, which matters only for string types.
                    cColonna Colonna = new cColonna( "", null, 50, false );

                    if( ( Att = DBObject.ContieneTipo( Attributi, typeof( CampoAttribute ) ) ) != null )
                    {
                        Colonna.Nome = ( ( CampoAttribute )Att ).NomeCampo;
                        Colonna.Tipo = FI.FieldType;
                        Colonna.Size = ( ( CampoAttribute )Att ).SizeCampo;
                    }
                    else if( ( Att = DBObject.ContieneTipo( Attributi, typeof( Relazione1_1Attribute ) ) ) != null )
                    {
                        Colonna.Nome = ( string )( ( Relazione1_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente;
                        Colonna.Tipo = typeof( System.Int32 );
                    }
                    else if( ( Att = DBObject.ContieneTipo( Attributi, typeof( RelazioneN_1Attribute ) ) ) != null )
                    {
                        Colonna.Nome = ( string )( ( RelazioneN_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente;
                        Colonna.Tipo = typeof( System.Int32 );
                    }
                    else
                    { continue; }

                    // Commas go between columns and never before the first, so the text reads ( A
                    // int, B nvarchar(50), C Float ) for three such fields.
                    if( PrimoCampo )
                    { PrimoCampo = false; }
                    else
                    { DB.Comando.CommandText += ", "; }

                    var NomeTipoDba = GetDBType_SqlServer( Colonna.Tipo, Colonna.Size );
                    // An unmapped type returns false before the statement runs, so no partial
                    // table is created.
                    if( string.IsNullOrEmpty( NomeTipoDba ) )
                    { return false; }

                    DB.Comando.CommandText += Colonna.Nome + " " + NomeTipoDba;
                }
                DB.Comando.CommandText += " )";
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 33, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Aggiunge uno specifico campo in tabella.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="NomeTabella"></param>
        /// <param name="Colonna"></param>
        /// <returns></returns>
        private static bool AggiungeColonnaInTabella_SqlServerCE( string StringaDiConnessione, string NomeTabella, cColonna Colonna )
        {
            // Adds one column to a Compact table. The type is resolved before any connection
            // opens, and an unmapped type returns false at once.
            DB_AccessBase DB = null;

            var NomeTipoDba = GetDBType_SqlServerCE( Colonna.Tipo, Colonna.Size );
            if( string.IsNullOrEmpty( NomeTipoDba ) )
            { return false; }

            var sql = "ALTER TABLE " + NomeTabella + " ADD " + Colonna.Nome + " " + NomeTipoDba;
            // Id becomes the primary key, and NotNull columns get DEFAULT 0, which supplies a
            // value for rows already in the table.
            if( Colonna.Nome == "Id" )
            {
                sql += " NOT NULL DEFAULT 0 PRIMARY KEY";
            }
            else if( Colonna.NotNull )
            {
                sql += " NOT NULL DEFAULT 0";
            }

            try
            {
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = sql;
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                // The failing statement text is appended to the logged error.
                cSetup.Errore( "DBObject_Utils", 34, e.Message + "\rComando: " + sql, eTipoMessaggi.Critici );
                return false;
            }
            finally
            {
                if( DB != null ) { DB.Dispose(); }
            }
        }

        /// <summary>
        /// Aggiunge uno specifico campo in tabella.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="NomeTabella"></param>
        /// <param name="Colonna"></param>
        /// <returns></returns>
        private static bool AggiungeColonnaInTabella_SqlServer( string StringaDiConnessione, string NomeTabella, cColonna Colonna )
        {
            // SQL Server variant. Id is added as an IDENTITY primary key, so the server numbers
            // existing and new rows, and NotNull columns get NOT NULL with no default.
            var NomeTipoDba = GetDBType_SqlServer( Colonna.Tipo, Colonna.Size );
            DB_AccessBase DB = null;

            var sql = "ALTER TABLE " + NomeTabella + " ADD " + Colonna.Nome + " " + NomeTipoDba;
            if( Colonna.Nome == "Id" )
            {
                sql += " NOT NULL IDENTITY PRIMARY KEY";
            }
            else if( Colonna.NotNull )
            {
                sql += " NOT NULL";
            }

            try
            {
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = sql;
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 36, e.Message + "\rComando: " + sql, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Access counterpart of GetDBType_SqlServer. Every result starts with a space so it can be
        /// appended straight after a column name, and an unmapped type logs an error and returns
        /// null.
        /// </summary>
        private static string GetDBType_Access( Type Tipo, short SizeColonna )
        {
            try
            {
                string DBType = "";
                switch( Tipo.Name )
                {
                    case "Bitmap":
                        DBType = " Image";
                        break;
                    case "bool":
                    case "Boolean":
                        DBType = " Bit";
                        break;
                    case "char":
                    case "Char":
                        DBType = " text(1)";
                        break;
                    case "DateTime":
                        DBType = " Datetime";
                        break;
                    case "Double":
                        DBType = " Double";
                        break;
                    case "float":
                    case "Float":
                        DBType = " real";
                        break;
                    case "Int16":
                        DBType = " smallint";
                        break;
                    case "Int32":
                        DBType = " Integer";
                        break;
                    case "Int64":
                        DBType = " Bigint";
                        break;
                    case "Single":
                        DBType = " real";
                        break;
                    case "UInt32":
                        // UInt32 is widened to decimal(10,0), ten digits, which holds its largest
                        // value 4294967295.
                        DBType = " decimal(10,0)";
                        break;
                    case "string":
                    case "String":
                        // Strings up to 255 characters get text(n), so 255 gives text(255); longer
                        // strings get plain text with no length.
                        if( SizeColonna <= 255 )
                        { DBType = " text(" + SizeColonna.ToString() + ")"; }
                        else
                        { DBType = " text"; }
                        break;
                    case "TimeSpan":
                        // TimeSpan shares the Datetime column type with DateTime.
                        DBType = " Datetime";
                        break;
                    case "Image":
                        DBType = " Image";
                        break;
                    default:
                        string M = "Il seguente tipo di dati non è previsto nella libreria: '" + Tipo.Name + "'";
                        M += "\rContattare l'autore per un aggiornamento";
                        cSetup.Errore( "DBObject_Utils", 37, M, eTipoMessaggi.Critici );
                        return null;
                }
                return DBType;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 38, e.Message, eTipoMessaggi.Critici );
                return null;
            }
        }

        /// <summary>
        /// Compact counterpart. Unlike the SQL Server mapping, it also covers Byte, Char, Guid and
        /// the unsigned integers, and it returns null for an unmapped type.
        /// </summary>
        private static string GetDBType_SqlServerCE( Type Tipo, short SizeCampo )
        {
            try
            {
                string DBType = null;
                switch( Tipo.Name )
                {
                    case "Bitmap":
                        DBType = "image";
                        break;

                    case "bool":
                    case "Boolean":
                        DBType = "bit";
                        break;

                    case "Byte":
                        DBType = "tinyint";
                        break;

                    case "Char":
                    case "char":
                        DBType = "nchar(1)";
                        break;

                    case "DateTime":
                        DBType = "datetime";
                        break;

                    case "Double":
                    // TimeSpan shares the float column type with Double.
                    case "TimeSpan":
                        DBType = "float";
                        break;

                    case "Image":
                        DBType = "image";
                        break;

                    case "Guid":
                        DBType = "uniqueidentifier";
                        break;

                    case "Int16":
                        DBType = "smallint";
                        break;

                    case "UInt16":
                        // Five digits hold the largest UInt16 value, 65535.
                        DBType = "numeric(5,0)";
                        break;

                    case "Int32":
                        DBType = "integer";
                        break;

                    case "UInt32":
                        // Ten digits hold the largest UInt32 value, 4294967295.
                        DBType = "numeric(10,0)";
                        break;

                    case "Int64":
                        DBType = "bigint";
                        break;

                    case "UInt64":
                        // Twenty digits hold the largest UInt64 value, 18446744073709551615.
                        DBType = "numeric(20,0)";
                        break;

                    case "Single":
                        DBType = "real";
                        break;

                    case "string":
                    case "String":
                        // Same 4000-character threshold as SQL Server: nvarchar(n) below it, ntext
                        // at or above it.
                        if( SizeCampo < 4000 )
                        { DBType = "nvarchar(" + SizeCampo.ToString() + ")"; }
                        else
                        { DBType = "ntext"; }
                        break;

                    default:
                        string M = "Il seguente tipo di dati non è previsto nella libreria: '" + Tipo.Name + "'";
                        M += "\rContattare l'autore per un aggiornamento";
                        cSetup.Errore( "DBObject_Utils", 39, M, eTipoMessaggi.Critici );
                        return null;
                }

                return DBType;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 40, e.Message, eTipoMessaggi.Critici );
                return null;
            }
        }

        /// <summary>
        /// Existence is inferred from a SELECT * on the table succeeding. Any failure, including a
        /// connection error, reads as the table not existing.
        /// </summary>
        private static bool EsisteTabella_Access( string StringaDiConnessione, string NomeTabella )
        {
            DB_AccessBase DB = null;
            try
            {
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = "SELECT * FROM " + NomeTabella;
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 41, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally
            {
                if( DB != null )
                { DB.Dispose(); }
            }
        }


        private static bool CreaTabella_Access( string StringaDiConnessione, string NomeTabella )
        {
            DB_AccessBase DB = null;
            try
            {
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                // The new table holds only an Integer Id under the constraint name
                // MyFieldConstraint. CreaAggiornaTabella_Access then adds the other columns one by
                // one.
                DB.Comando.CommandText = "CREATE TABLE " + NomeTabella + " (Id Integer NOT NULL CONSTRAINT MyFieldConstraint PRIMARY KEY)";
                if( !DB.EseguiComando() )
                { return false; }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 43, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Exact, case-sensitive lookup in the INFORMATION_SCHEMA table list.
        /// </summary>
        private static bool EsisteTabella_SqlServerCE( string StringaDiConnessione, string NomeTabella )
        {
            var ListaTabelle = new List<string>();
            try
            {
                if( !OggettiEsistenti_SqlServerCE( StringaDiConnessione, "Tabelle", "", ListaTabelle ) )
                { return false; }
                return ListaTabelle.Contains( NomeTabella );
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 44, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
        }

        private static bool EsisteTabella_SqlServer( string StringaDiConnessione, string NomeTabella )
        {
            var ListaTabelle = new List<string>();
            try
            {
                if( !OggettiEsistenti_SqlServer( StringaDiConnessione, "Tabelle", "", ListaTabelle ) )
                { return false; }
                return ListaTabelle.Contains( NomeTabella );
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 45, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
        }

        /// <summary>
        /// Runs one INFORMATION_SCHEMA query and copies the first column of every row into Lista.
        /// It returns the column names of NomeTabella when Tipo is "Colonne" in any casing, and all
        /// table names otherwise.
        /// </summary>
        private static bool OggettiEsistenti_SqlServerCE( string StringaDiConnessione, string Tipo, string NomeTabella, IList<string> Lista )
        {
            DB_AccessBase DB = null;
            try
            {
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                if( Tipo.ToUpper() == "COLONNE" )
                {
                    DB.Comando.CommandText = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@NomeTabella";
                    var Parametro = DB.Comando.CreateParameter();
                    Parametro.ParameterName = "@NomeTabella";
                    // The table name travels as a parameter. A null name is sent as an empty
                    // string, which matches no table.
                    Parametro.Value = NomeTabella ?? "";
                    DB.Comando.Parameters.Add( Parametro );
                }
                else
                { DB.Comando.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES"; }

                if( !DB.EseguiComando() )
                { return false; }

                // Lista is cleared only when rows come back, so an empty result leaves whatever
                // the caller put in it.
                if( DB.HasRows )
                {
                    Lista.Clear();
                    // The rows are copied into a list before the wrapper is disposed, and DB is
                    // then set to null so the finally block does not dispose it twice.
                    var DR = DB.Risultati.Cast<System.Data.IDataRecord>().ToList();
                    DB.Dispose(); DB = null;
                    foreach( var Record in DR )
                    {
                        Lista.Add( Record[0].ToString() );
                    }
                }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 46, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// SQL Server twin of the Compact helper, with the same query, parameter and clearing rule.
        /// </summary>
        private static bool OggettiEsistenti_SqlServer( string StringaDiConnessione, string Tipo, string NomeTabella, IList<string> Lista )
        {
            DB_AccessBase DB = null;
            try
            {
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                if( Tipo.ToUpper() == "COLONNE" )
                {
                    DB.Comando.CommandText = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@NomeTabella";
                    var Parametro = DB.Comando.CreateParameter();
                    Parametro.ParameterName = "@NomeTabella";
                    Parametro.Value = NomeTabella ?? "";
                    DB.Comando.Parameters.Add( Parametro );
                }
                else
                { DB.Comando.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES"; }

                if( !DB.EseguiComando() )
                { return false; }

                if( DB.HasRows )
                {
                    Lista.Clear();
                    var DR = DB.Risultati.Cast<System.Data.IDataRecord>().ToList();
                    DB.Dispose(); DB = null;
                    foreach( var Record in DR )
                    { Lista.Add( Record[0].ToString() ); }
                }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 47, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Creates a Compact table holding only an identity Id; an existing table with exactly that
        /// name counts as success.
        /// </summary>
        private static bool CreaTabella_SqlServerCE( string StringaDiConnessione, string NomeTabella )
        {
            DB_AccessBase DB = null;
            try
            {
                IList<string> ListaTabelle = new List<string>();
                if( !OggettiEsistenti_SqlServerCE( StringaDiConnessione, "Tabelle", "", ListaTabelle ) )
                { return false; }

                if( ListaTabelle.Contains( NomeTabella ) )
                { return true; }

                var Tipo = typeof( System.Int32 );
                var NomeCampo = "Id";
                string NomeTipoDba = "";
                // For GetDBType_SqlServerCE, an unmapped type is marked by null, not by an empty
                // string.
                if( ( NomeTipoDba = GetDBType_SqlServerCE( Tipo, 0 ) ) == null )
                { return false; }

                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = "CREATE TABLE " + NomeTabella + " ( ";
                DB.Comando.CommandText += NomeCampo + " " + NomeTipoDba;
                // IDENTITY makes the engine number Id for each inserted row. The resulting text is
                // CREATE TABLE T ( Id integer NOT NULL IDENTITY PRIMARY KEY ).
                DB.Comando.CommandText += " NOT NULL IDENTITY PRIMARY KEY";
                DB.Comando.CommandText += " )";
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 48, e.Message, eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Crea la tabella del tipo indicato o vi aggiunge le colonne mancanti; con Verifica controlla soltanto che sia aggiornata.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="Tipo"></param>
        /// <param name="Prefisso"></param>
        /// <param name="Verifica"></param>
        /// <returns></returns>
        private static bool CreaAggiornaTabella_SqlServerCE( string StringaDiConnessione, Type Tipo, string Prefisso = "", bool Verifica = false )
        {
            DB_AccessBase DB = null;

            try
            {
                // The table name is Prefisso plus the Tabella attribute name. Existence is an
                // exact, case-sensitive lookup in INFORMATION_SCHEMA.TABLES.
                var NomeTabella = Prefisso + GetNomeTabella( Tipo );
                bool EsisteTabella = false;

                var FIArray = GetCampiRelazioni( Tipo, eTipoFieldInfo.ALL_CUSTOM );

                IList<string> ListaColonne = new List<string>();
                var ListaTabelle = new List<string>();
                // If listing the tables fails, EsisteTabella stays false and the method goes on to
                // create the table.
                if( OggettiEsistenti_SqlServerCE( StringaDiConnessione, "Tabelle", null, ListaTabelle ) )
                { EsisteTabella = ListaTabelle.Contains( NomeTabella ); }

                // For an existing table, the column names are read once up front. For a new table,
                // one CREATE TABLE statement is started and the loop extends it.
                if( EsisteTabella )
                { OggettiEsistenti_SqlServerCE( StringaDiConnessione, "Colonne", NomeTabella, ListaColonne ); }
                else
                {
                    // Verify mode stops at an absent table.
                    if( Verifica )
                    { return false; }
                    DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                    DB.Comando.CommandText = "CREATE TABLE " + NomeTabella + " ( ";
                }

                bool PrimoCampo = true;
                foreach( FieldInfo FI in FIArray )
                {
                    if( DBObject.IsValidoAttributo( FI, Tipo ) == false )
                    { continue; }

                    object[] Attributi = FI.GetCustomAttributes( false );
                    object Att;
                    // Defaults are no name, no type, size 50 and nullable; relation columns keep
                    // these apart from their name and the Int32 type.
                    cColonna Campo = new cColonna( "", null, 50, false );

                    if( ( Att = DBObject.ContieneTipo( Attributi, typeof( CampoAttribute ) ) ) != null )
                    {
                        Campo.Nome = ( ( CampoAttribute )Att ).NomeCampo;
                        Campo.Tipo = FI.FieldType;
                        Campo.Size = ( ( CampoAttribute )Att ).SizeCampo;
                        if( Campo.Tipo == typeof( System.String ) && Campo.Size == 0 ) // CORREZIONE AUTOMATICA PER CAMPI 'string' senza campi SizeCampo definito.
                        { Campo.Size = 255; }
                        Campo.NotNull = ( ( CampoAttribute )Att ).NotNull;
                    }
                    else if( ( Att = DBObject.ContieneTipo( Attributi, typeof( Relazione1_1Attribute ) ) ) != null )
                    {
                        Campo.Nome = ( string )( ( Relazione1_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente;
                        Campo.Tipo = typeof( System.Int32 );
                    }
                    else if( ( Att = DBObject.ContieneTipo( Attributi, typeof( RelazioneN_1Attribute ) ) ) != null )
                    {
                        Campo.Nome = ( string )( ( RelazioneN_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente;
                        Campo.Tipo = typeof( System.Int32 );
                    }
                    else
                    { continue; }


                    // On an existing table Id is never touched, since it was created together with
                    // the table.
                    if( EsisteTabella == true && Campo.Nome.ToUpper() == "ID" )
                    { continue; }

                    // The comma logic applies only to the CREATE TABLE text; existing tables get
                    // one ALTER per column instead.
                    if( !EsisteTabella )
                    {
                        if( PrimoCampo )
                        { PrimoCampo = false; }
                        else
                        { DB.Comando.CommandText += ", "; }
                    }

                    if( EsisteTabella )
                    {
                        // The column lookup is case-sensitive and compares only presence, not type
                        // or size.
                        if( ListaColonne.Contains( Campo.Nome ) == true )
                        { continue; }
                        if( Verifica )
                        { return false; }

                        // AGGIUNTA COLONNA A TABELLA ESISTENTE
                        if( AggiungeColonnaInTabella_SqlServerCE( StringaDiConnessione, NomeTabella, Campo ) == false )
                        { return false; }
                    }
                    else
                    {
                        // For a new table, each column's type is resolved as it is appended, and
                        // an unmapped type returns false before any statement runs.
                        var NomeTipoDba = GetDBType_SqlServerCE( Campo.Tipo, Campo.Size );
                        if( string.IsNullOrEmpty( NomeTipoDba ) )
                        { return false; }

                        DB.Comando.CommandText += Campo.Nome + " " + NomeTipoDba;
                        // Id is declared NOT NULL PRIMARY KEY without IDENTITY here, unlike in
                        // CreaTabella_SqlServerCE. For example, fields Id and a string Nome of
                        // size 0 give CREATE TABLE T ( Id integer NOT NULL PRIMARY KEY, Nome
                        // nvarchar(255) ).
                        if( Campo.Nome == "Id" )
                        {
                            DB.Comando.CommandText += " NOT NULL PRIMARY KEY";
                        }
                        else if( Campo.NotNull )
                        {
                            DB.Comando.CommandText += " NOT NULL";
                        }
                    }
                }
                // An existing table has already been updated column by column, and verify mode can
                // only get here on an existing table with no difference found, so both cases
                // return true without running the wrapper.
                if( EsisteTabella | Verifica )
                { return true; }

                // DB is created only on the new-table path, the only path that reaches here; the
                // closing parenthesis completes the statement.
                if( DB != null )
                {
                    DB.Comando.CommandText += " )";
                    return DB.EseguiComando();
                }
                return false;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 49, e.Message + ". Tipo:" + Tipo.ToString(), eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        /// <summary>
        /// Crea la tabella del tipo indicato o vi aggiunge le colonne mancanti; con Verifica controlla soltanto che sia aggiornata.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="Tipo"></param>
        /// <param name="Prefisso"></param>
        /// <param name="Verifica"></param>
        /// <returns></returns>
        private static bool CreaAggiornaTabellaSQLServer( string StringaDiConnessione, Type Tipo, string Prefisso = "", bool Verifica = false )
        {
            // SQL Server twin of the Compact method above, with the same name rules, the same
            // presence-only column checks and the same statement shape, but with types from
            // GetDBType_SqlServer.
            DB_AccessBase DB = null;

            try
            {
                var NomeTabella = Prefisso + GetNomeTabella( Tipo );
                bool EsisteTabella = false;

                var FIArray = GetCampiRelazioni( Tipo, eTipoFieldInfo.ALL_CUSTOM );

                IList<string> ListaColonne = new List<string>();
                var ListaTabelle = new List<string>();
                // If listing the tables fails, EsisteTabella stays false and the method goes on to
                // create the table.
                if( OggettiEsistenti_SqlServer( StringaDiConnessione, "Tabelle", null, ListaTabelle ) )
                { EsisteTabella = ListaTabelle.Contains( NomeTabella ); }

                if( EsisteTabella )
                {
                    OggettiEsistenti_SqlServer( StringaDiConnessione, "Colonne", NomeTabella, ListaColonne );
                }
                else
                {
                    if( Verifica )
                    { return false; }
                    DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                    DB.Comando.CommandText = "CREATE TABLE " + NomeTabella + " ( ";
                }

                bool PrimoCampo = true;
                foreach( FieldInfo FI in FIArray )
                {
                    if( DBObject.IsValidoAttributo( FI, Tipo ) == false )
                    { continue; }

                    object[] Attributi = FI.GetCustomAttributes( false );
                    object Att;
                    cColonna Campo = new cColonna( "", null, 50, false );

                    if( ( Att = DBObject.ContieneTipo( Attributi, typeof( CampoAttribute ) ) ) != null )
                    {
                        Campo.Nome = ( ( CampoAttribute )Att ).NomeCampo;
                        Campo.Tipo = FI.FieldType;
                        Campo.Size = ( ( CampoAttribute )Att ).SizeCampo;
                        if( Campo.Tipo == typeof( System.String ) && Campo.Size == 0 ) // CORREZIONE AUTOMATICA PER CAMPI 'string' senza campi SizeCampo definito.
                        { Campo.Size = 255; }
                        Campo.NotNull = ( ( CampoAttribute )Att ).NotNull;
                    }
                    else if( ( Att = DBObject.ContieneTipo( Attributi, typeof( Relazione1_1Attribute ) ) ) != null )
                    {
                        Campo.Nome = ( string )( ( Relazione1_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente;
                        Campo.Tipo = typeof( System.Int32 );
                    }
                    else if( ( Att = DBObject.ContieneTipo( Attributi, typeof( RelazioneN_1Attribute ) ) ) != null )
                    {
                        Campo.Nome = ( string )( ( RelazioneN_1Attribute )Att ).ListaCollegamenti[0].CampoSorgente;
                        Campo.Tipo = typeof( System.Int32 );
                    }
                    else
                    { continue; }


                    if( EsisteTabella == true && Campo.Nome.ToUpper() == "ID" )
                    { continue; }

                    if( !EsisteTabella )
                    {
                        if( PrimoCampo )
                        { PrimoCampo = false; }
                        else
                        { DB.Comando.CommandText += ", "; }
                    }

                    if( EsisteTabella )
                    {
                        // Presence is checked case-sensitively against INFORMATION_SCHEMA.COLUMNS.
                        // An absent column is added through AggiungeColonnaInTabella_SqlServer,
                        // which declares Id as IDENTITY, while the CREATE TABLE text below does
                        // not.
                        if( ListaColonne.Contains( Campo.Nome ) == true )
                        { continue; }
                        if( Verifica )
                        { return false; }

                        // AGGIUNTA COLONNA A TABELLA ESISTENTE
                        if( AggiungeColonnaInTabella_SqlServer( StringaDiConnessione, NomeTabella, Campo ) == false )
                        { return false; }
                    }
                    else
                    {
                        var NomeTipoDba = GetDBType_SqlServer( Campo.Tipo, Campo.Size );
                        // GetDBType_SqlServer returns "" for unknown types.
                        if( string.IsNullOrEmpty( NomeTipoDba ) )
                        { return false; }

                        DB.Comando.CommandText += Campo.Nome + " " + NomeTipoDba;
                        if( Campo.Nome == "Id" )
                        {
                            // For example, fields Id and a Double Peso give CREATE TABLE T ( Id
                            // int NOT NULL PRIMARY KEY, Peso Float ).
                            DB.Comando.CommandText += " NOT NULL PRIMARY KEY";
                        }
                        else if( Campo.NotNull )
                        {
                            DB.Comando.CommandText += " NOT NULL";
                        }
                    }
                }
                if( EsisteTabella | Verifica )
                { return true; }

                // Only the new-table path reaches this point, so DB is set.
                DB.Comando.CommandText += " )";
                return DB.EseguiComando();
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 50, e.Message + ". Tipo:" + Tipo.ToString(), eTipoMessaggi.Critici );
                return false;
            }
            finally { if( DB != null ) { DB.Dispose(); } }
        }

        #endregion

        #region METODI DEL DB_ACCESS SOLO STATICO
        /// <summary>
        /// Svuota la tabella del tipo indicato
        /// </summary>
        /// <param name="Tipo"></param>
        /// <returns></returns>        
        public static bool Clear( Type Tipo, string stringaDiConnessione = null, eTipoMessaggi tipoMessaggi = eTipoMessaggi.Nessuno )
        {
            // A null or empty string falls back to cSetup.StringaDiConnessione.
            string StringaUsata = stringaDiConnessione;
            if( string.IsNullOrEmpty( StringaUsata ) )
            { StringaUsata = cSetup.StringaDiConnessione; }
            eTipoMessaggi TipoMessaggiUsato = tipoMessaggi;
            // Nessuno is treated as not given, so a caller cannot silence messages by passing it;
            // cSetup.TipoMessaggi is used instead.
            if( TipoMessaggiUsato == eTipoMessaggi.Nessuno )
            { TipoMessaggiUsato = cSetup.TipoMessaggi; }

            try
            {
                var DB = new DB_Access( StringaUsata, TipoMessaggiUsato );
                // The table mapped to Tipo is emptied by DB_Access.Clear.
                return DB.Clear( Tipo );
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 51, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
        }

        #endregion

        #region FUNZIONI UTILITY STATICHE PRIVATE

        /// <summary>
        ///     Restituisce l'ennumerazione dei campi e delle sole relazioni 
        /// </summary>
        /// <param name="TipoFieldInfo"></param>
        /// <returns></returns>
        internal static IList<FieldInfo> GetCampiRelazioni( Type Tipo, eTipoFieldInfo TipoFieldInfo )
        {
            // Filters the fields that DBObject.GetAttributi returns. ALL keeps every field, Campi
            // needs a Campo attribute, Relazioni needs a Relazione attribute, and ALL_CUSTOM needs
            // either of the two.
            var ATT = new List<FieldInfo>();
            foreach( FieldInfo FI in DBObject.GetAttributi( Tipo ) )
            {
                if( TipoFieldInfo == eTipoFieldInfo.ALL )
                { ATT.Add( FI ); }
                else
                {
                    var Attributes = FI.GetCustomAttributes( false );
                    // Outside ALL, a field with no attributes at all is dropped before the kind
                    // test.
                    if( Attributes.Length == 0)
                    { continue; }

                    // A value not named in the switch matches no case, so the field is kept as
                    // long as it has some attribute.
                    switch( TipoFieldInfo )
                    {
                        case eTipoFieldInfo.Campi:
                            if( DBObject.ContieneTipo( Attributes, typeof( CampoAttribute ) ) == null )
                            { continue; }
                            break;
                        case eTipoFieldInfo.Relazioni:
                            if( DBObject.ContieneTipo( Attributes, typeof( RelazioneAttribute ) ) == null )
                            { continue; }
                            break;
                        case eTipoFieldInfo.ALL_CUSTOM:
                            if( DBObject.ContieneTipo( Attributes, typeof( CampoAttribute ) ) == null &&
                              DBObject.ContieneTipo( Attributes, typeof( RelazioneAttribute ) ) == null )
                            { continue; }
                            break;
                    }
                    ATT.Add( FI );
                }
            }
            return ATT;
        }

        /// <summary>
        /// Restituisce il nome del db in base ad una stringa
        /// </summary>
        /// <param name="Stringa"></param>
        /// <returns></returns>
        internal static string GetNomeDBDaStringa( string Stringa )
        {
            // Returns the file that a connection string points at: the Data Source for Access and
            // Compact, or the AttachDbFilename for SQL Server. An unknown engine or a string the
            // builder cannot parse yields null.
            try
            {
                var TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( Stringa );
                switch( TipoDatabase )
                {
                    case cTipoDatabase.eTipoDatabase.Access:
                        var SBo = new OleDbConnectionStringBuilder( Stringa );
                        return SBo.DataSource;
                    case cTipoDatabase.eTipoDatabase.SQLServerCE:
                        var SBc = new SqlConnectionStringBuilder( Stringa );
                        return SBc.DataSource;
                    case cTipoDatabase.eTipoDatabase.SQLServer:
                    case cTipoDatabase.eTipoDatabase.SQLServer_File:
                        var SBs = new SqlConnectionStringBuilder( Stringa );
                        // A server database named only by Initial Catalog has no file, so the
                        // result is empty.
                        return SBs.AttachDBFilename;
                    default:
                        return null;
                }
            }
            catch( Exception )
            { return null; }
        }

        #endregion

        #region METODI TRASVERSALI

        /// <summary>
        /// viene modificato il campo della tabella indicata con i valori passati come parametro.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="NomeTabella"></param>
        /// <param name="Campi"></param>
        /// <param name="Valori"></param>
        /// <param name="Filtri"></param>
        /// <param name="Tipi"></param>
        /// <returns></returns>
        public static bool AggiornaCampi( string StringaDiConnessione, string NomeTabella, string[] Campi, object[] Valori, cFilter[] Filtri = null, Type[] Tipi = null )
        {
            // Fields and values pair by position, so their counts must match; a mismatch returns
            // false before any connection opens.
            if( Campi.Length != Valori.Length )
            {
                cSetup.AddErrore( "Errore in AggiornaCampi(). Numero Campi diverso da numero valori" );
                return false;
            }

            DB_AccessBase DB = null;
            try
            {
                bool PrimoCampo = true;
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                // Builds UPDATE <table> SET with one AddValoreUpdate per field, joined by commas.
                // For example, Campi {A, B} with one filter gives UPDATE T SET <A>,<B> WHERE
                // <filter>.
                DB.Comando.CommandText = "UPDATE " + NomeTabella + " SET ";
                for( int i = 0; i < Campi.Length; i++ )
                {
                    if( PrimoCampo )
                    { PrimoCampo = false; }
                    else
                    { DB.Comando.CommandText += ","; }

                    // With Tipi, the declared types are used. Without it, each value's runtime
                    // type is used, so a null value throws, and the catch logs it and returns
                    // false. When given, Tipi must be at least as long as Campi.
                    if( Tipi != null )
                    { if( DB.AddValoreUpdate( Campi[i], Tipi[i], Valori[i] ) == false ) { return false; } }
                    else
                    { if( DB.AddValoreUpdate( Campi[i], Valori[i].GetType(), Valori[i] ) == false ) { return false; } }
                }

                // Without filters the statement has no WHERE clause and updates every row of the
                // table.
                if( Filtri != null )
                {
                    DB.Comando.CommandText += " WHERE ";
                    bool PrimoFiltro = true;
                    // Filters are joined with AND only.
                    foreach( var f in Filtri )
                    {
                        if( !PrimoFiltro )
                        { DB.Comando.CommandText += " AND "; }
                        PrimoFiltro = false;
                        DB.AddFilterWhere( f.NomeCampo, f.Operation, f.Valore );
                    }
                }

                if( !DB.EseguiComando() )
                { return false; }

                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 58, e.ToString(), eTipoMessaggi.Critici );
                return false;
            }
            finally
            {
                if( DB != null )
                { DB.Dispose(); }
            }
        }

        /// <summary>
        /// vengono restituiti i valori dei campi indicati per il record con l'Id specificato.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="NomeTabella"></param>
        /// <param name="Id"></param>
        /// <param name="Campi"></param>
        /// <param name="Valori"></param>
        public static bool GetCampi( string StringaDiConnessione, string NomeTabella, int Id, string[] Campi, out object[] Valori )
        {
            // Valori is allocated before anything can fail, so the out array always has one slot
            // per field, all null on failure.
            Valori = new object[Campi.Length];
            DB_AccessBase DB = null;
            try
            {
                bool PrimoCampo = true;
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                // The SELECT lists the fields as given and then filters on Id equal to the
                // requested value through AddFilterWhere.
                DB.Comando.CommandText = "SELECT ";
                for( int i = 0; i < Campi.Length; i++ )
                {
                    if( PrimoCampo )
                    { PrimoCampo = false; }
                    else
                    { DB.Comando.CommandText += ","; }

                    DB.Comando.CommandText += Campi[i];
                }
                DB.Comando.CommandText += " FROM " + NomeTabella;
                DB.Comando.CommandText += " WHERE ";
                DB.AddFilterWhere( "Id", "=", Id );

                if( !DB.EseguiComando() )
                { return false; }

                // Only the first row is read. When no row is found, an error with the command text
                // is logged and false is returned.
                if( !DB.HasRows || !DB.Risultati.Read() )
                {
                    cSetup.AddErrore( "Errore in GetCampi().\n DataReader vuoto per Id='" + Id.ToString() + "' per Comando:\n" +
                    DB.Comando.CommandText );
                    return false;
                }

                // Values are read by column name, so each entry of Campi must match a column in
                // the result; an unknown name throws and ends as false.
                for( int i = 0; i < Campi.Length; i++ )
                { Valori[i] = DB.Risultati[Campi[i]]; }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 59, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally
            {
                if( DB != null )
                { DB.Dispose(); }
            }
        }

        /// <summary>
        /// vengono restituiti i valori dei campi indicati per il record con il valore del campo chiave specificato.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="NomeTabella"></param>
        /// <param name="NomeCampoChiave"></param>
        /// <param name="ValoreCampoChiave"></param>
        /// <param name="Campi"></param>
        /// <param name="Valori"></param>
        public static bool GetCampi( string StringaDiConnessione, string NomeTabella, string NomeCampoChiave, object ValoreCampoChiave, string[] Campi, out object[] Valori )
        {
            // Same as the Id overload, but the caller chooses the key field and its value; when
            // several rows match, only the first is read.
            Valori = new object[Campi.Length];
            DB_AccessBase DB = null;
            try
            {
                bool PrimoCampo = true;
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = "SELECT ";
                for( int i = 0; i < Campi.Length; i++ )
                {
                    if( PrimoCampo )
                    { PrimoCampo = false; }
                    else
                    { DB.Comando.CommandText += ","; }

                    DB.Comando.CommandText += Campi[i];
                }
                DB.Comando.CommandText += " FROM " + NomeTabella;
                DB.Comando.CommandText += " WHERE ";
                DB.AddFilterWhere( NomeCampoChiave, "=", ValoreCampoChiave );

                if( !DB.EseguiComando() )
                { return false; }

                if( !DB.HasRows || !DB.Risultati.Read() )
                {
                    cSetup.AddErrore( "Errore in GetCampi().\n DataReader vuoto per NomeCampoChiave='" + NomeCampoChiave + "' per Comando:\n" +
                    DB.Comando.CommandText );
                    return false;
                }

                for( int i = 0; i < Campi.Length; i++ )
                { Valori[i] = DB.Risultati[Campi[i]]; }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 60, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally
            {
                if( DB != null )
                { DB.Dispose(); }
            }
        }

        /// <summary>
        /// vengono restituiti i valori dei campi indicati per il record che soddisfa i filtri specificati.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="NomeTabella"></param>
        /// <param name="Filtri"></param>
        /// <param name="Campi"></param>
        /// <param name="Valori"></param>
        public static bool GetCampi( string StringaDiConnessione, string NomeTabella, cFilter[] Filtri, string[] Campi, out object[] Valori )
        {
            Valori = new object[Campi.Length];
            DB_AccessBase DB = null;
            try
            {
                bool Primo = true;
                DB = new DB_AccessBase( StringaDiConnessione, cSetup.TipoMessaggi );
                DB.Comando.CommandText = "SELECT ";
                for( int i = 0; i < Campi.Length; i++ )
                {
                    if( Primo )
                    { Primo = false; }
                    else
                    { DB.Comando.CommandText += ","; }

                    DB.Comando.CommandText += Campi[i];
                }
                DB.Comando.CommandText += " FROM " + NomeTabella;
                DB.Comando.CommandText += " WHERE ";

                // Filters are joined with AND. Filtri must not be null, because a null array
                // throws inside the try and ends as false.
                Primo = true;
                foreach( var f in Filtri )
                {
                    if( !Primo )
                    { DB.Comando.CommandText += " AND "; }
                    DB.AddFilterWhere( f.NomeCampo, f.Operation, f.Valore );
                    Primo = false;
                }
                if( !DB.EseguiComando() )
                { return false; }

                if( !DB.HasRows || !DB.Risultati.Read() )
                {
                    cSetup.AddErrore( "Errore in GetCampi(). Comando:\n" + DB.Comando.CommandText );
                    return false;
                }

                for( int i = 0; i < Campi.Length; i++ )
                { Valori[i] = DB.Risultati[Campi[i]]; }
                return true;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 61, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
            finally
            {
                if( DB != null )
                { DB.Dispose(); }
            }
        }

        /// <summary>
        /// Delegata di ritorno di funzioni su data base che informa dello stato di esecuzione di un'operazione.
        /// </summary>
        /// <param name="nOggetti">Numero di oggetti da caricare in DB_Access.LeggiTabella_</param>
        public delegate void OggettiCoinvoltiDaOperazione( int nOggetti );

        /// <summary>
        /// delegata di risultato di lettura di un oggetto dalla tabella.
        /// </summary>
        /// <param name="ResultOK"></param>
        public delegate void RisultatoOperazioneSuOggetto( bool ResultOK );

        /// <summary>
        /// Legge i values di una tabella e passa al metodo OnOggettiDaLeggere il numero degli oggetti da leggere. Dopo aver caricato
        /// ogni oggetto viene chiamato il metodo OnOggettoLetto con il risultato del caricamento.
        /// </summary>
        /// <param name="Lista"></param>
        /// <param name="Filters"></param>
        /// <param name="OnOggettiDaLeggere"></param>
        /// <param name="OnOggettoLetto"></param>
        /// <returns></returns>
        public static bool LeggiTabella( string StringaDiConnessione, Type Tipo, IList Lista, cFilter[] Filters = null,
          OggettiCoinvoltiDaOperazione OnOggettiDaLeggere = null, RisultatoOperazioneSuOggetto OnOggettoLetto = null )
        {
            // Passes the list, filters and progress callbacks unchanged to DB_Access.LeggiTabella;
            // only exceptions raised before or during that call are logged here.
            try
            {
                var DB = new DB_Access( StringaDiConnessione, cSetup.TipoMessaggi );
                return DB.LeggiTabella( Lista, Tipo, Filters, OnOggettiDaLeggere, OnOggettoLetto );
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 62, e.Message, eTipoMessaggi.Debug );
                return false;
            }
        }

        /// <summary>
        /// Dictionary form of the same wrapper; exceptions are logged with their full text rather
        /// than only the message.
        /// </summary>
        public static bool LeggiTabella( string StringaDiConnessione, Type Tipo, IDictionary Dizionario, cFilter[] Filters = null,
          OggettiCoinvoltiDaOperazione OnOggettiDaLeggere = null, RisultatoOperazioneSuOggetto OnOggettoLetto = null )
        {
            try
            {
                var DB = new DB_Access( StringaDiConnessione, cSetup.TipoMessaggi );
                return DB.LeggiTabella( Dizionario, Tipo, Filters, OnOggettiDaLeggere, OnOggettoLetto );
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 63, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
        }

        /// <summary>
        /// Restituisce il nome della tabella sulla quale scrivere cif un oggetto specificato.
        /// </summary>
        /// <param name="Tipo"></param>
        /// <returns></returns>
        public static string GetNomeTabella( Type Tipo )
        {
            // Only attributes on Tipo itself are read, not inherited ones, and the type must match
            // TabellaAttribute exactly. A class without its own attribute gives null and an error,
            // which IsAggiornateTabelle tolerates by skipping such types.
            try
            {
                var ATT = Tipo.GetCustomAttributes( false );
                foreach( Attribute A in ATT )
                { if( A.GetType() == typeof( TabellaAttribute ) ) { return ( ( TabellaAttribute )A ).NomeTabella; } }

                cSetup.AddErrore( "Errore in GetNomeTabella(). \n Nome non trovato per tipo:'" + Tipo.Name + "'" );
                return null;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 64, e.ToString(), eTipoMessaggi.Debug );
                return null;
            }
        }

        /// <summary>
        /// Restituisce il nome della classe dell'oggetto indicato (esempio: Gruppi se è gruppi);
        /// </summary>
        /// <param name="Tipo"></param>
        /// <returns></returns>
        public static string GetNomeClasse( Type Tipo )
        {
            // Same exact-type search for ClasseAttribute, but an absent attribute is not an error
            // and yields an empty string; DisplayVincoli then falls back to the CLR type name.
            try
            {
                var ATT = Tipo.GetCustomAttributes( false );
                foreach( Attribute A in ATT )
                { if( A.GetType() == typeof( ClasseAttribute ) ) { return ( ( ClasseAttribute )A ).NomeClasse; } }
                return "";
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 65, e.ToString(), eTipoMessaggi.Debug );
                return "";
            }
        }

        /// <summary>
        /// Restituisce true nel caso in cui l'oggetto sia cncellabile senza problemi di violazione di vincoli d'integrità.
        /// </summary>
        /// <returns></returns>
        public static bool IsCancellabile( Type Tipo, int Id )
        {
            // Tipo needs an accessible parameterless constructor and must derive from DBObject.
            // The instance carries only the global connection string and the Id into
            // VerificaCancellazione.
            try
            {
                var O = ( DBObject )Activator.CreateInstance( Tipo );
                O.StringaDiConnessione = cSetup.StringaDiConnessione;
                O.Id = Id;
                return O.VerificaCancellazione( true );
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 66, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
        }

        /// <summary>
        /// True when the first stack frame outside this assembly belongs to DBObject's assembly, or
        /// when no outside frame exists and the two assemblies are the same.
        /// </summary>
        internal static bool IsChiamataInterna()
        {
            Assembly Nostro = Assembly.GetAssembly( typeof( DBObject ) );
            var CallerAssembly = callingAssemblyByStackTrace();
            return Nostro == CallerAssembly;
        }

        /// <summary>
        /// Frames are walked from the innermost outward, starting with this method itself, and the
        /// first whose declaring type lives in another assembly is returned.
        /// </summary>
        private static Assembly callingAssemblyByStackTrace()
        {
            Assembly executing = Assembly.GetExecutingAssembly();
            try
            {
                //capture the current stack trace in a StackFrame array
                StackFrame[] stackFrames = new StackTrace().GetFrames();

                //loop through the stack trace
                foreach( StackFrame sFrame in stackFrames )
                {
                    //store the method assembly temporarily
                    Assembly temp = sFrame.GetMethod().DeclaringType.Assembly;

                    //if the method assembly does not 
                    //equals the current assembly, then we 
                    //found our caller
                    if( temp != executing )
                    {
                        return temp;
                    }
                }

                //return the current assembly if no caller was found
                return executing;
            }
            catch
            {
                // Any exception while walking the frames falls back to this assembly.
                return executing;
            }
        }

        #endregion

        #region METODI ESTERNI

        /// <summary>
        /// viene consentito all'utente di scegliere una stringa di connessione.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <returns></returns>
        public static string SceltaStringaDiConnessione( string StringaDiConnessione, bool CambioTipoDatabase = false )
        {
            string NomeArchivio = null;
            string NuovaStringa = "";
            try
            {
                // Without a type change, the dialog is limited to the current engine's file type.
                // A SQL Server string opens no dialog, so NuovaStringa stays empty and the method
                // returns null.
                if( !CambioTipoDatabase )
                {
                    switch( cTipoDatabase.CalcolaTipoDataBase( StringaDiConnessione ) )
                    {
                        case cTipoDatabase.eTipoDatabase.SQLServer:
                            break;
                        case cTipoDatabase.eTipoDatabase.Access:
                            // SceltaArchivio builds the new string from
                            // cSetup.StringaDiConnessione; the argument here only decides which
                            // dialog to show.
                            SceltaArchivio( ref NuovaStringa, ref NomeArchivio, true, false, false );
                            break;
                        case cTipoDatabase.eTipoDatabase.SQLServerCE:
                            SceltaArchivio( ref NuovaStringa, ref NomeArchivio, false, false, true );
                            break;
                        case cTipoDatabase.eTipoDatabase.SQLServer_File:
                            SceltaArchivio( ref NuovaStringa, ref NomeArchivio, false, true, false );
                            break;
                    }
                }
                else
                { NuovaStringa = FormSceltaArchivio.GetStringaDiConnessione( StringaDiConnessione, CambioTipoDatabase ); }
                // An empty result, from a cancelled dialog or an unhandled engine, returns null
                // and leaves cSetup untouched.
                if( string.IsNullOrEmpty( NuovaStringa ) )
                { return null; }

                // Success also replaces the global connection string in cSetup, not just the
                // returned value.
                cSetup.StringaDiConnessione = NuovaStringa;
                return NuovaStringa;
            }
            catch( Exception )
            { return null; }
        }

        /// <summary>
        /// viene consentito all'utente di scegliere un archivio e viene modificata la stringa di connessione passata come parametro 
        /// in base al nuovo archivio scelto. Viene anche restituito il nome dell'archivio scelto.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="NomeArchivio"></param>
        /// <returns></returns>
        public static bool SceltaArchivio( ref string StringaDiConnessione, ref string NomeArchivio, bool Access = true,
          bool SQLServer = true, bool SQLServerCompact = true )
        {
            OpenFileDialog FileDB = null;
            try
            {
                FileDB = new OpenFileDialog();
                // The filter text is built only from the allowed engines, with | between entries.
                // All three together give Archivio Access|*.mdb|Archivio SQL Server|*.mdf|Archivio
                // SQL Server Compact|*.sdf.
                FileDB.Filter = "";
                if( Access )
                { FileDB.Filter += "Archivio Access|*.mdb"; }
                if( SQLServer )
                {
                    if( FileDB.Filter != "" )
                    { FileDB.Filter += "|Archivio SQL Server|*.mdf"; }
                    else
                    { FileDB.Filter += "Archivio SQL Server|*.mdf"; }
                }
                if( SQLServerCompact )
                {
                    if( FileDB.Filter != "" )
                    { FileDB.Filter += "|Archivio SQL Server Compact|*.sdf"; }
                    else
                    { FileDB.Filter += "Archivio SQL Server Compact|*.sdf"; }
                }

                FileDB.AddExtension = false;
                FileDB.AutoUpgradeEnabled = true;
                // CheckFileExists is off, so a file name that does not exist yet can be returned,
                // which CreaDatabase uses to create a new database; the folder must already exist.
                FileDB.CheckFileExists = false;
                FileDB.CheckPathExists = true;
                FileDB.DereferenceLinks = true;
                FileDB.Multiselect = false;
                FileDB.RestoreDirectory = false;
                FileDB.ShowReadOnly = false;
                FileDB.SupportMultiDottedExtensions = false;
                FileDB.Title = "Scelta Archivio di Lavoro";
                FileDB.ValidateNames = true;
                if( FileDB.ShowDialog() != DialogResult.OK )
                { return false; }

                // The engine is worked out from the chosen file name and compared with the engine
                // of the current global connection string.
                cTipoDatabase.eTipoDatabase TipoDatabase = cTipoDatabase.CalcolaTipoDataBase( FileDB.FileName );
                cTipoDatabase.eTipoDatabase TipoDatabaseCurrent = cTipoDatabase.CalcolaTipoDataBase( cSetup.StringaDiConnessione );
                switch( TipoDatabase )
                {
                    case cTipoDatabase.eTipoDatabase.Access:
                        NomeArchivio = FileDB.FileName;
                        OleDbConnectionStringBuilder SBo = null;
                        // For the same engine, the current string is kept and only its Data Source
                        // is swapped, so provider and options carry over. For a different engine,
                        // that engine's template is used instead.
                        if( TipoDatabase == TipoDatabaseCurrent )
                        { SBo = new OleDbConnectionStringBuilder( cSetup.StringaDiConnessione ) { DataSource = NomeArchivio }; }
                        else
                        { SBo = new OleDbConnectionStringBuilder( DBObject_Utils.StringaDiConnessioneFacSimile_Access4 ) { DataSource = NomeArchivio }; }
                        StringaDiConnessione = SBo.ConnectionString;
                        return true;
                    case cTipoDatabase.eTipoDatabase.SQLServerCE:
                        NomeArchivio = FileDB.FileName;
                        SqlConnectionStringBuilder SBc = null;
                        if( TipoDatabase == TipoDatabaseCurrent )
                        { SBc = new SqlConnectionStringBuilder( cSetup.StringaDiConnessione ) { DataSource = NomeArchivio }; }
                        else
                        { SBc = new SqlConnectionStringBuilder( DBObject_Utils.StringaDiConnessioneFacSimile_SQLServerCE ) { DataSource = NomeArchivio }; }
                        StringaDiConnessione = SBc.ConnectionString;
                        return true;
                    case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    case cTipoDatabase.eTipoDatabase.SQLServer:
                        NomeArchivio = FileDB.FileName;
                        SqlConnectionStringBuilder SBs = null;
                        // Both SQL Server kinds point AttachDbFilename at the chosen .mdf and keep
                        // the instance and other options of the base string.
                        if( TipoDatabase == TipoDatabaseCurrent )
                        { SBs = new SqlConnectionStringBuilder( cSetup.StringaDiConnessione ) { AttachDBFilename = NomeArchivio }; }
                        else
                        { SBs = new SqlConnectionStringBuilder( DBObject_Utils.StringaDiConnessioneFacSimile_SQLServer ) { AttachDBFilename = NomeArchivio }; }
                        StringaDiConnessione = SBs.ConnectionString;
                        return true;
                    default:
                        // A file whose engine is not recognized returns false and leaves both ref
                        // arguments as they were.
                        return false;
                }
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 67, e.ToString(), eTipoMessaggi.Debug );
                return false;
            }
        }

        /// <summary>
        /// Restituisce la lista degli oggetti che vincolano la cancellazione dell'oggetto passato come parametro.
        /// </summary>
        /// <param name="Oggetto"></param>
        /// <returns></returns>
        public static List<DBObject> GetVincoli( string StringaDiConnessione, DBObject Oggetto )
        {
            // Returns null when nothing blocks the deletion. Otherwise it returns the chain: the
            // object that references Oggetto, then the object that references that one, and so on.
            List<DBObject> Lista = null;
            DBObject OggettoRicorsivo = null;
            bool IsVincoliFree = false;
            try
            {
                // The first search passes Verificato false, which leaves 1:N relations out; every
                // later search passes true and includes them.
                OggettoRicorsivo = VerificaCancellazioneRicorsiva( StringaDiConnessione, Oggetto, false, ref IsVincoliFree );
                if( OggettoRicorsivo != null )
                {
                    Lista = new List<DBObject>();
                    Lista.Add( OggettoRicorsivo );
                    // The loop ends when no further blocker is found, or when the chain comes back
                    // to an object already in it.
                    while( ( OggettoRicorsivo = VerificaCancellazioneRicorsiva( StringaDiConnessione, OggettoRicorsivo, true, ref IsVincoliFree ) ) != null &&
                      !Lista.Concat( new[] { Oggetto } ).Any( O => O.GetType() == OggettoRicorsivo.GetType() && O.Id == OggettoRicorsivo.Id ) )
                    { Lista.Add( OggettoRicorsivo ); }
                }
                return Lista;
            }
            catch( Exception )
            { return null; }
        }

        /// <summary>
        /// viene composto il messaggio con gli oggetti che non consentono la cancellazione di Oggetto.
        /// </summary>
        /// <param name="Oggetto"></param>
        /// <param name="ListaVincoli"></param>
        public static void DisplayVincoli( DBObject Oggetto, List<DBObject> ListaVincoli )
        {
            // Nothing is shown for a null or empty chain.
            if( ListaVincoli == null || ListaVincoli.Count == 0 )
            { return; }

            string M = "";
            DBObject Vincolo = null;
            try
            {
                string NomeOggetto = GetNomeClasse( Oggetto.GetType() );
                if( string.IsNullOrEmpty( NomeOggetto ) )
                { NomeOggetto = Oggetto.GetType().Name; } // SE QUA TROVA IL NOME DELL'OGGETTO, ALLORA NON C'E' IL NOME DEFINITO NELL'ATTRIBUTO DELLA CLASSE
                M = "Eliminazione dell'oggetto '" + NomeOggetto + "' ";
                M += " NON consentita a causa di violazione dei vincoli d'integrità.";
                M += "\nDi seguito la catena degli oggetti che violano i Vincoli d'integrità:";
                // Adds one paragraph per blocker, in chain order, naming its ClasseAttribute name,
                // or its CLR type name when it has none, followed by its Id.
                for( int i = 0; i < ListaVincoli.Count; i++ )
                {
                    Vincolo = ListaVincoli[i];
                    NomeOggetto = DBObject_Utils.GetNomeClasse( Vincolo.GetType() );
                    if( string.IsNullOrEmpty( NomeOggetto ) )
                    { NomeOggetto = Vincolo.GetType().Name; } // SE QUA TROVA IL NOME DELL'OGGETTO, ALLORA NON C'E' IL NOME DEFINITO NELL'ATTRIBUTO DELLA CLASSE
                    M += "\n\nOggetto di tipo='" + NomeOggetto + "' con Id='" + Vincolo.Id.ToString() + "' che usa l'elemento che si sta tentando di eliminare.";
                }
                // The message box blocks until it is dismissed; an error while building the text
                // is swallowed, and nothing is shown.
                MessageBox.Show( M, "Informazione" );
            }
            catch( Exception )
            { return; }
        }

        #endregion

        #region METODI INTERNI ALLA DLL


        /// <summary>
        /// viene restituito un oggetto che vincola l'oggetto passato se 
        /// quest'oggetto è vincolato da altri oggetti, altrimenti null.
        /// </summary>
        /// <param name="Oggetto"></param>
        private static DBObject VerificaCancellazioneRicorsiva( string StringaDiConnessione, DBObject Oggetto, bool Verificato,
          ref bool IsVincoliFree )
        {
            // Scans every DBObject class except Oggetto's own type and its subclasses for relation
            // links that point at Oggetto's type, and queries each candidate table for a row that
            // references Oggetto.
            int Id = 0;
            DBObject OggettoVincolante = null;
            foreach( var CS in DBObject.GetDBClass( false ) )
            {
                if( CS == Oggetto.GetType() || CS.IsSubclassOf( Oggetto.GetType() ) )
                { continue; }

                // LETTURA DEGLI ATTRIBUTI DI RELAZIONI DI TIPO:
                // Relazione1_NAttribute
                // Relazione1_1Attribute
                // RelazioneN_1Attribute               
                var FIArrayRel = DBObject_Utils.GetRelazioni( CS, eTipoRelazione.TR_All );

                foreach( cInfoRelazione InfoRelazione in FIArrayRel )
                {
                    // Only 1:N, N:1 and 1:1 relations have a case; N:M relations are passed over.
                    switch( InfoRelazione.Relazione.GetTipo() )
                    {
                        case eTipoRelazione.TR_1_N:
                            // 1:N links are followed only when Verificato is true, that is, in the
                            // searches after the first one in GetVincoli.
                            if( Verificato )
                            {
                                foreach( var C in ( ( Relazione1_NAttribute )InfoRelazione.Relazione ).ListaCollegamenti )
                                {
                                    var TipoDestinazione = ( ( Relazione1_NAttribute )InfoRelazione.Relazione ).TipoDestinazione;
                                    // A link applies when its destination type equals Oggetto's
                                    // type or when either type derives from the other.
                                    if( TipoDestinazione == Oggetto.GetType() || Oggetto.GetType().IsSubclassOf( TipoDestinazione )
                                     || TipoDestinazione.IsSubclassOf( Oggetto.GetType() ) )
                                    {
                                        // IsVincoliFree turns false as soon as a candidate
                                        // relation is found, whether or not a row then matches.
                                        IsVincoliFree = false;
                                        DB_AccessBase DB = null;
                                        try
                                        {
                                            DB = new DB_AccessBase( StringaDiConnessione, eTipoMessaggi.Nessuno );
                                            // The table is that of the class in CS's hierarchy
                                            // that maps the link's source field. The filter is Id
                                            // equal to the value of Oggetto's field mapped to the
                                            // link's destination column.
                                            DB.Comando.CommandText = "SELECT Id FROM " + GetNomeTabellaInLista( StringaDiConnessione, CS, C.CampoSorgente.ToString(), "" ) + " WHERE ";
                                            var F = DBObject.GetAttributi( Oggetto.GetType() );
                                            // The destination value must be a boxed int; a null or
                                            // any other type throws, and the catch moves on to the
                                            // next link.
                                            var Valore = ( int )GetValoreAttributoDaCampo( Oggetto, F, C.CampoDestinazione );
                                            DB.AddFilterWhere( "Id", "=", Valore );
                                            // A failed command is logged against Oggetto before
                                            // the row check.
                                            if( !DB.EseguiComando() )
                                            { cSetup.Errore( Oggetto, 70, "Fallito Comando SQL:" + DB.Comando.CommandText, eTipoMessaggi.Critici ); }
                                            if( DB.HasRows && DB.Risultati.Read() )
                                            {
                                                // The found Id and a new CS instance are kept. The
                                                // break leaves only the loop over this relation's
                                                // links, so later relations and classes keep
                                                // searching, and a later match replaces this one.
                                                Id = int.Parse( DB.Risultati["Id"].ToString() );
                                                OggettoVincolante = ( DBObject )Activator.CreateInstance( CS );
                                                break;
                                            }
                                            // Moves to the next link; the finally block still
                                            // disposes the wrapper.
                                            continue;
                                        }
                                        catch( Exception )
                                        { continue; }
                                        finally
                                        { if( DB != null ) { DB.Dispose(); } }
                                    }
                                }
                            }
                            break;
                        case eTipoRelazione.TR_N_1:
                            foreach( var C in ( ( RelazioneN_1Attribute )InfoRelazione.Relazione ).ListaCollegamenti )
                            {
                                // For N:1, the declared type of the field mapped to the link's
                                // source column decides whether the relation points at Oggetto's
                                // type.
                                var TipoAttributo = GetTipoAttributoDaCampo( CS, C.CampoSorgente.ToString() );
                                if( TipoAttributo == Oggetto.GetType() || Oggetto.GetType().IsSubclassOf( TipoAttributo )
                                 || TipoAttributo.IsSubclassOf( Oggetto.GetType() ) )
                                {
                                    IsVincoliFree = false;
                                    DB_AccessBase DB = null;
                                    try
                                    {
                                        DB = new DB_AccessBase( StringaDiConnessione, eTipoMessaggi.Nessuno );
                                        DB.Comando.CommandText = "SELECT Id FROM " + GetNomeTabellaInLista( StringaDiConnessione, CS, C.CampoSorgente.ToString(), "" ) + " WHERE ";
                                        // Filters CS's table on that source column equal to
                                        // Oggetto.Id, that is, rows that reference Oggetto.
                                        DB.AddFilterWhere( C.CampoSorgente.ToString(), "=", Oggetto.Id );
                                        if( !DB.EseguiComando() )
                                        { cSetup.Errore( Oggetto, 71, "Fallito Comando SQL:" + DB.Comando.CommandText, eTipoMessaggi.Critici ); }
                                        if( DB.HasRows && DB.Risultati.Read() )
                                        {
                                            Id = int.Parse( DB.Risultati["Id"].ToString() );
                                            OggettoVincolante = ( DBObject )Activator.CreateInstance( CS );
                                            // Here the Id is also stored on the instance; Carica
                                            // below loads the object by the same Id in every case.
                                            OggettoVincolante.Id = Id;
                                            break;
                                        }
                                        continue;
                                    }
                                    catch( Exception )
                                    { continue; }
                                    finally { if( DB != null ) { DB.Dispose(); } }
                                }
                            }
                            break;
                        case eTipoRelazione.TR_1_1:
                            foreach( var C in ( ( Relazione1_1Attribute )InfoRelazione.Relazione ).ListaCollegamenti )
                            {
                                // 1:1 links are checked the same way as N:1 links.
                                var TipoAttributo = GetTipoAttributoDaCampo( CS, C.CampoSorgente.ToString() );
                                if( TipoAttributo == Oggetto.GetType() || Oggetto.GetType().IsSubclassOf( TipoAttributo )
                                 || TipoAttributo.IsSubclassOf( Oggetto.GetType() ) )
                                {
                                    IsVincoliFree = false;
                                    DB_AccessBase DB = null;
                                    try
                                    {
                                        DB = new DB_AccessBase( StringaDiConnessione, eTipoMessaggi.Nessuno );
                                        DB.Comando.CommandText = "SELECT Id FROM " + GetNomeTabellaInLista( StringaDiConnessione, CS, C.CampoSorgente.ToString(), "" ) + " WHERE ";
                                        DB.AddFilterWhere( C.CampoSorgente.ToString(), "=", Oggetto.Id );
                                        if( !DB.EseguiComando() )
                                        { cSetup.Errore( Oggetto, 72, "Fallito Comando SQL:" + DB.Comando.CommandText, eTipoMessaggi.Critici ); }
                                        if( DB.HasRows && DB.Risultati.Read() )
                                        {
                                            Id = int.Parse( DB.Risultati["Id"].ToString() );
                                            OggettoVincolante = ( DBObject )Activator.CreateInstance( CS );
                                            OggettoVincolante.Id = Id;
                                            break;
                                        }
                                        continue;
                                    }
                                    catch( Exception )
                                    { continue; }
                                    finally { if( DB != null ) { DB.Dispose(); } }
                                }
                            }
                            break;
                    }
                }
            }
            // Only the last blocker found is returned, and only when its Id is positive and Carica
            // loads it; otherwise the result is null.
            if( OggettoVincolante != null && Id > 0 )
            {
                if( OggettoVincolante.Carica( Id ) )
                {
                    return OggettoVincolante; // RITORNA L'OGGETTO E IL RELATIVO ID CHE VINCOLA L'OGGETTO.
                }
            }
            return null;
        }

        /// <summary>
        /// viene restituito il valore del campo dell'attributo corrispondente al campo definito
        /// nel database SQL nella classe.
        /// </summary>
        /// <param name="Oggetto"></param>
        /// <param name="AttributoArray"></param>
        /// <param name="NomeCampo"></param>
        /// <returns></returns>
        internal static object GetValoreAttributoDaCampo( DBObject Oggetto, FieldInfo[] AttributoArray, string NomeCampo )
        {
            // Finds the field of Oggetto mapped to the column NomeCampo and returns its value: the
            // plain value for a Campo field, or the related object's _Id for a 1:1 or N:1 link
            // whose source column matches.
            try
            {
                object[] AttributoClasse;
                CampoAttribute ValoreCampoAttributo;
                Relazione1_1Attribute R1;
                RelazioneN_1Attribute RN1;
                foreach( FieldInfo ValoreAttributo in AttributoArray )
                {
                    // Each kind is looked up separately by exact attribute type; a field carrying
                    // more than one attribute of the same kind is not tested for that kind.
                    AttributoClasse = ValoreAttributo.GetCustomAttributes( typeof( CampoAttribute ), false );
                    if( AttributoClasse.Length == 1 ) // ATTRIBUTO DI TIPO CAMPO
                    {
                        ValoreCampoAttributo = ( CampoAttribute )AttributoClasse[0];
                        // Column names are compared case-insensitively.
                        if( ValoreCampoAttributo.NomeCampo.ToUpper() == NomeCampo.ToUpper() )
                        {
                            return ValoreAttributo.GetValue( Oggetto );
                        }
                    }

                    AttributoClasse = ValoreAttributo.GetCustomAttributes( typeof( Relazione1_1Attribute ), false );
                    if( AttributoClasse.Length == 1 ) // ATTRIBUTO DI TIPO REALZIONE
                    {
                        R1 = ( Relazione1_1Attribute )AttributoClasse[0];
                        foreach( cCollegamento C in R1.ListaCollegamenti )
                        {
                            // When the related object field is null, reading _Id throws; the catch
                            // reports the error through Oggetto's own error list and returns null.
                            if( C.CampoSorgente.ToString().ToUpper() == NomeCampo.ToUpper() )
                            { return ( ( DBObject )ValoreAttributo.GetValue( Oggetto ) )._Id; }
                        }
                    }

                    AttributoClasse = ValoreAttributo.GetCustomAttributes( typeof( RelazioneN_1Attribute ), false );
                    if( AttributoClasse.Length == 1 ) // ATTRIBUTO DI TIPO REALZIONE
                    {
                        RN1 = ( RelazioneN_1Attribute )AttributoClasse[0];
                        foreach( cCollegamento C in RN1.ListaCollegamenti )
                        {
                            if( C.CampoSorgente.ToString().ToUpper() == NomeCampo.ToUpper() )
                            { return ( ( DBObject )ValoreAttributo.GetValue( Oggetto ) )._Id; }
                        }
                    }
                }


                // A miss is reported only when IsChiamataInterna says the call came from outside;
                // internal callers get a silent null.
                if( !IsChiamataInterna() )
                { cSetup.AddErrore( "Errore in GetValoreAttributoDaCampo()." ); }
                return null;
            }
            catch( Exception e )
            {
                Oggetto.Errori.Errore( 70, e.ToString(), eTipoMessaggi.Debug );
                return null;
            }
        }

        /// <summary>
        /// restituisce il tipo di dato del campo SQL nella classe relativo al valore specificato.
        /// </summary>
        /// <param name="Tipo"></param>
        /// <param name="NomeCampo"></param>
        /// <returns></returns>
        internal static Type GetTipoAttributoDaCampo( Type Tipo, string NomeCampo )
        {
            // Same search as GetValoreAttributoDaCampo, but over the fields of a type, returning
            // the field's declared type; for a relation column this is the related class.
            FieldInfo[] AttributoArray = DBObject.GetAttributi( Tipo );
            object[] AttributoClasse = null;
            try
            {
                foreach( FieldInfo ValoreAttributo in AttributoArray )
                {
                    AttributoClasse = ValoreAttributo.GetCustomAttributes( typeof( CampoAttribute ), false );
                    if( AttributoClasse.Length == 1 ) // ATTRIBUTO DI TIPO CAMPO
                    {
                        var ValoreCampoAttributo = ( CampoAttribute )AttributoClasse[0];
                        if( ValoreCampoAttributo.NomeCampo.ToUpper() == NomeCampo.ToUpper() )
                        { return ValoreAttributo.FieldType; }
                    }

                    AttributoClasse = ValoreAttributo.GetCustomAttributes( typeof( Relazione1_1Attribute ), false );
                    if( AttributoClasse.Length == 1 ) // ATTRIBUTO DI TIPO REALZIONE
                    {
                        var R1 = ( Relazione1_1Attribute )AttributoClasse[0];
                        foreach( cCollegamento C in R1.ListaCollegamenti )
                        {
                            if( C.CampoSorgente.ToString().ToUpper() == NomeCampo.ToUpper() )
                            { return ValoreAttributo.FieldType; }
                        }
                    }

                    AttributoClasse = ValoreAttributo.GetCustomAttributes( typeof( RelazioneN_1Attribute ), false );
                    if( AttributoClasse.Length == 1 ) // ATTRIBUTO DI TIPO REALZIONE
                    {
                        var RN1 = ( RelazioneN_1Attribute )AttributoClasse[0];
                        foreach( cCollegamento C in RN1.ListaCollegamenti )
                        {
                            if( C.CampoSorgente.ToString().ToUpper() == NomeCampo.ToUpper() )
                            { return ValoreAttributo.FieldType; }
                        }
                    }
                }
                // A miss always logs an error and returns null; unlike GetValoreAttributoDaCampo,
                // there is no exception for internal calls.
                cSetup.AddErrore( "Errore in GetTipoAttributoDaCampo(). \n Tipo:'" + Tipo.Name + "' Nome Nome Campo:'" + NomeCampo + "'" );
                return null;
            }
            catch( Exception e )
            {
                cSetup.Errore( "DBObject_Utils", 71, e.ToString(), eTipoMessaggi.Debug );
                return null;
            }
        }
        #endregion
    }

    #endregion
}
