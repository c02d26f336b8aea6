/*
 * Wraps one ADO.NET connection and one command for Access (through OLE DB or ODBC), SQL Server and
 * SQL Server CE, choosing the provider classes by inspecting the connection string. Callers build
 * a statement by appending to Comando.CommandText, either directly or through AddFilterWhere and
 * AddValoreUpdate, which also attach typed parameters through AddParametro and its per-provider
 * helpers, and then call EseguiComando. A SELECT leaves its open reader in Risultati for the
 * caller to read, while other text statements run under a transaction that the instance opens,
 * commits and disposes itself unless the caller supplied one. The constructor records whether the
 * connection and the transaction belong to this instance, and the closing and disposing paths use
 * those flags to decide what they may end.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace AlleMex.ObjectDBAccess
{
    /// \addtogroup ObjectDBAccess
    /// \{
    /// \n
    /// Questa classe mantiene la connessione al database e avvalora il comando. \n
    /// Nell'avvalorazione del comando gestisce anche le transazioni. \n
    /// 
    /// La classe contiene metodi per la connessione ai database di tipo: \n
    ///  - Microsoft Access (Ole\Odbc) \n
    ///  - Microsoft Sql Server \n  
    ///  - Microsoft Sql Server Ce \n  
    /// \}
    ///   
    /// 

    public sealed class DB_AccessBase : IDisposable
    {
        /// <summary>
        /// Effective message level, taken from the constructor argument or, when that is Nessuno,
        /// from cSetup.TipoMessaggi during Inizializza.
        /// </summary>
        eTipoMessaggi _TipoMessaggi;
        #region Proprietà
        /// <summary>
        /// Backed by _Connessione, which the static InizializzaConnessione fills by reference when
        /// no connection was passed in.
        /// </summary>
        DbConnection Connessione { get { return _Connessione; } set { _Connessione = value; } }
        string StringaDiConnessione { get { return _StringaDiConnessione; } }
        eTipoMessaggi TipoMessaggi { get { return _TipoMessaggi; } }
        #endregion

        #region Variabili Pubbliche
        /// <summary>
        /// Callers can test this after a SELECT run through EseguiComando, before they read
        /// Risultati.
        /// </summary>
        public bool HasRows
        {
            get
            {
                // Because && binds tighter than ||, this is true when a reader exists and either
                // it reports rows, or the database is SQL Server CE, where HasRows is not
                // consulted and any non-null reader counts as having rows.
                return ( Risultati != null && ( this.TipoDatabase != cTipoDatabase.eTipoDatabase.SQLServerCE && Risultati.HasRows || this.TipoDatabase == cTipoDatabase.eTipoDatabase.SQLServerCE) );

            }
        }
        /// <summary>
        /// Permette di utilizzare l'istanza del comando.
        /// </summary>
        public DbCommand Comando { get; set; }
        /// <summary>
        /// Never left empty after Inizializza, because a null or empty argument is replaced with
        /// cSetup.StringaDiConnessione.
        /// </summary>
        string _StringaDiConnessione = "";
        #endregion

        #region Variabili Private
        bool GestiscoTransazione; // Se la transazione non è passata da fuori la gestisco io, altrimenti è in carico al chiamante
        /// <summary>
        /// True when the constructor received no connection, so Dispose may close and dispose the
        /// connection it created.
        /// </summary>
        bool GestiscoConnessione;
        /// <summary>
        /// Computed once from the connection string, and every provider-specific branch in the
        /// class switches on it, so the string must describe the same provider as any connection
        /// passed in.
        /// </summary>
        cTipoDatabase.eTipoDatabase TipoDatabase;
        cErrori Errori = new cErrori();
        /// <summary>
        /// Holds the reader left open by the last SELECT. EseguiComando closes an earlier reader
        /// before it runs the next command, and ChiudiComando and Dispose close it too.
        /// </summary>
        public DbDataReader Risultati;
        DbConnection _Connessione;
        DbTransaction Transazione;// Per impostazione di default, quando viene creata un'istanza di DbConnection, si trova in uno stato in cui non è associata a una transazione.
        # endregion

        #region Costruttori
        /// <summary>
        /// Siccome la connessione passata in input mi imposta anche il comando.Connection gestisco il dispose di questo, e se necessario anche della connessione.
        /// Se posso metterla DA QUA chiudo il comando quando chiamo ChiudiComando() E GestiscoConnessione è true.
        /// </summary>
        /// <param name="StringaDiConnessione"></param>
        /// <param name="tipoMessaggi"></param>
        /// <param name="Connessione"></param>
        /// <param name="Transazione"></param>
        public DB_AccessBase(string StringaDiConnessione = null, eTipoMessaggi tipoMessaggi=eTipoMessaggi.Nessuno, DbConnection Connessione = null, DbTransaction Transazione = null)
        {
            // Ownership flags are fixed here, before Inizializza runs, and are never changed
            // afterwards, so the commit, rollback and close logic always follows what the
            // constructor received.
            this.GestiscoTransazione = Transazione == null;
            this.GestiscoConnessione = Connessione == null;
            this.Transazione = Transazione;
            Inizializza(StringaDiConnessione, tipoMessaggi, Connessione);
        }

        /// <summary>
        /// Resolves defaults, obtains a connection and creates the matching command type. The
        /// provider detection here repeats the static InizializzaConnessione, so the two must be
        /// kept in step for the connection and the command to come from the same provider.
        /// </summary>
        private void Inizializza(string stringaDiConnessione, eTipoMessaggi TipoMessaggi, DbConnection Connessione)
        {
            try
            {            
                _StringaDiConnessione = stringaDiConnessione;
                if (string.IsNullOrEmpty(_StringaDiConnessione))
                {
                    _StringaDiConnessione = cSetup.StringaDiConnessione;
                }
                _TipoMessaggi = TipoMessaggi;
                if (_TipoMessaggi == eTipoMessaggi.Nessuno)
                {
                    _TipoMessaggi = cSetup.TipoMessaggi;
                }


                // A connection passed by the caller is kept as it is. The type detection below
                // still reads only the connection string, not this object.
                this.Connessione = Connessione;

                TipoDatabase = cTipoDatabase.CalcolaTipoDataBase(this._StringaDiConnessione);
                if (this.Connessione == null)
                {
                    // Creates a new connection from the connection string only when none was
                    // supplied, which is also the case where GestiscoConnessione is true.
                    this.InizializzaConnessione();
                }
                switch (TipoDatabase)
                {
                    case cTipoDatabase.eTipoDatabase.Access:
                        // The checks are case-insensitive because the string is upper-cased first.
                        // OLEDB or ACE. is tested before DSN, so a string containing both gets OLE
                        // DB, and an Access string containing neither gets no command.
                        if (_StringaDiConnessione.ToUpper().Contains("OLEDB") || StringaDiConnessione.ToUpper().Contains("ACE."))
                        {
                            // Access commands get a fixed timeout of 150 seconds, while the SQL
                            // Server branches below use 0, which these providers treat as no time
                            // limit.
                            Comando = new System.Data.OleDb.OleDbCommand() { CommandTimeout = 150 };
                        }
                        else if (_StringaDiConnessione.ToUpper().Contains("DSN"))
                        {
                            Comando = new System.Data.Odbc.OdbcCommand() { CommandTimeout = 150 };
                        }           
                        break;
                    case cTipoDatabase.eTipoDatabase.SQLServer_File:
                    case cTipoDatabase.eTipoDatabase.SQLServer:
                        Comando = new System.Data.SqlClient.SqlCommand();
                        Comando.CommandTimeout = 0;
                        break;
                    case cTipoDatabase.eTipoDatabase.SQLServerCE:
                        Comando = new System.Data.SqlServerCe.SqlCeCommand() { CommandTimeout = 0 };
                        break;
                    default:
                        string Messaggio = "Tipo di Database non supportato.\n Stringa Di Connessione:" + StringaDiConnessione;
                        Errori.Errore(113, Messaggio);
                        break;
                }
                // Binds the command to whichever connection is in use, passed in or created, so
                // every later call to EseguiComando runs on it.
                Comando.Connection = this.Connessione;
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and then rethrown, so a constructor that
                // returns has completed every step.
                Errori.Errore(42, ex.Message);
                throw;
            }
        }     

        /// <summary>
        /// Returns true without opening anything when the transaction belongs to the caller.
        /// Otherwise it opens the connection if needed and begins a transaction at the given level,
        /// and it reports any failure as false rather than throwing.
        /// </summary>
        private bool StartTransazione(bool GestiscoTransazione, IsolationLevel LivelloIsolamento)
        {
            if (! GestiscoTransazione)
                return true;
            try
            {
                if (Connessione.State != ConnectionState.Open)
                {
                    Connessione.Open();
                }
                Transazione = Connessione.BeginTransaction(LivelloIsolamento);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Metodi Pubblici

        /// <summary>
        /// Instance wrapper that fills _Connessione by reference and turns any exception into a
        /// logged error and a false result.
        /// </summary>
        bool InizializzaConnessione()
        {
           try 
	        {
                return InizializzaConnessione(this._StringaDiConnessione, ref this._Connessione);          
	        }
	        catch (Exception ex)
	        {
                Errori.Errore(42, ex.Message);
                return false;
	        }
        }

        /// <summary>
        /// Builds a provider-specific connection from the string alone, for example a string
        /// containing DSN with Access detected gives an OdbcConnection. An unknown type returns
        /// false. An Access string with neither marker returns true while leaving Connessione
        /// unchanged.
        /// </summary>
        internal static bool InizializzaConnessione(string stringaDiConnessione, ref DbConnection Connessione)
        {
            switch (cTipoDatabase.CalcolaTipoDataBase(stringaDiConnessione))
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    if (stringaDiConnessione.ToUpper().Contains("OLEDB") || stringaDiConnessione.ToUpper().Contains("ACE."))
                    {
                        Connessione = new System.Data.OleDb.OleDbConnection() { ConnectionString = stringaDiConnessione };
                    }
                    else if (stringaDiConnessione.ToUpper().Contains("DSN"))
                    {
                        Connessione = new System.Data.Odbc.OdbcConnection() { ConnectionString = stringaDiConnessione };
                    }
                    break;
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                    Connessione = new System.Data.SqlClient.SqlConnection();
                    Connessione.ConnectionString = stringaDiConnessione;
                    break;
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    Connessione = new System.Data.SqlServerCe.SqlCeConnection() { ConnectionString = stringaDiConnessione };
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the connection only if it is not already open, so repeated calls are cheap.
        /// </summary>
        internal bool ApriConnessioneChiusa()
        {
            try
            {
                if (Connessione.State != ConnectionState.Open)
                {
                    Connessione.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                // On a failed open the command is cleaned up and, when the transaction is owned,
                // the connection is closed. The error is logged at Debug level and false is
                // returned, so EseguiComando stops without throwing.
                ChiudiConnessione();
                System.GC.Collect(); // il garbage collector!
                Errori.Errore(1397, ex.Message, eTipoMessaggi.Debug);
                return false;
            }
           
        }

        /// <summary>
        /// Always cleans the command through ChiudiComando first. The connection is closed, and a
        /// held transaction disposed, only when this instance owns the transaction, so a
        /// caller-supplied transaction keeps its connection open.
        /// </summary>
        void ChiudiConnessione()
        {
            ChiudiComando();
            if (Connessione != null && GestiscoTransazione)
            {
                Connessione.Close();
                if (Transazione != null && GestiscoTransazione)
                {
                    Transazione.Dispose();
                    Transazione = null;
                }
            }
        }

        /// <summary>
        /// Prepares the command for reuse: it cancels any pending work, closes the reader and
        /// clears the parameters. CommandText is left untouched, so the caller must reset it before
        /// appending the next statement.
        /// </summary>
        public void ChiudiComando()
        {
            if (Comando == null)
                return;
            // Cancel is skipped on SQL Server CE and whenever no CommandText has been set.
            if (TipoDatabase != cTipoDatabase.eTipoDatabase.SQLServerCE)
            {
				 if(!String.IsNullOrEmpty(Comando.CommandText))
                Comando.Cancel(); // Il cancel non si fa su SQL Server CE
            }
            if (Risultati != null)
            {
                this.Risultati.Close();
                this.Risultati = null;
            }
            // Clearing the parameters lets the next statement reuse names such as Data without
            // AddFilterWhere renaming them to Data1, Data2 and so on.
            Comando.Parameters.Clear();
        }

        /// <summary>
        /// Abortisce l'operazione sul database, si può usare anche come funzione di emergenza in mezzo al codice.
        /// </summary>
        public void AbortisciOperazione()
        {
            // After this call Comando is null, and when the connection is owned it is disposed as
            // well, so the instance cannot run further commands.
            Dispose();
        }

        /// <summary>
        /// Returns the year-extraction expression for the provider, for example field Data gives
        /// YEAR(Data) on Access and DATEPART(year,Data) on the SQL Server types. An unrecognised
        /// type gives an empty string.
        /// </summary>
        static public string YEAR(string StringaDiConnessione, string NomeCampo)
        {
            switch (cTipoDatabase.CalcolaTipoDataBase(StringaDiConnessione))
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    return "YEAR(" + NomeCampo + ")";
                case cTipoDatabase.eTipoDatabase.SQLServer:
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return "DATEPART(year," + NomeCampo + ")";
            }
            return "";
        }

        /// <summary>
        /// Aggiunge un filtro where tra i campi, utilizzando il Comando della class come strumento di lavoro.
        /// </summary>
        /// <param name="NomeCampo"></param>
        /// <param name="Operation"></param>
        /// <param name="Valore"></param>
        /// <param name="Funzione"></param>
        /// <returns></returns>
        public bool AddFilterWhere(string NomeCampo, string Operation, object Valore, string Funzione = null)
        {
            // The parameter name is derived from the original field name before any YEAR wrapping,
            // with dots and brackets turned into underscores, for example T.Data becomes T_Data.
            string NomeParametro = NomeCampo.Replace(".", "_").Replace("(", "_").Replace(")", "_");
            // Valore must be a string here, because it is cast directly. For example AB* becomes
            // AB% on Access.
            if (Operation.ToUpper().Contains("LIKE") && TipoDatabase == cTipoDatabase.eTipoDatabase.Access)
            {
                Valore = ((string)Valore).Replace("*", "%"); // Se non lo metto non me la fa il like
            }
            if (Funzione != null)
            {
                // Any function name containing YEAR or DATEPART, checked without regard to case,
                // wraps the field in the provider's year expression, for example
                // DATEPART(year,T.Data) on SQL Server.
                if (Funzione.ToUpper().Contains("YEAR") || Funzione.ToUpper().Contains("DATEPART"))
                {
                    NomeCampo = YEAR(this.StringaDiConnessione, NomeCampo);
                }
            }
            // Keeps parameter names unique within the command. If T_Data is taken, T_Data1 is
            // tried, then T_Data2 and so on, until a free name is found.
            if (Comando.Parameters.Contains(NomeParametro))
            {
                int index = 1;
                string nomeNuovoParametro = NomeParametro + "1";
                while (Comando.Parameters.Contains(nomeNuovoParametro))
                {
                    index++;
                    nomeNuovoParametro = NomeParametro + index.ToString();
                }
                NomeParametro = nomeNuovoParametro;
            }            
            // Appends only the bracketed condition, such as  (T.Data = @T_Data1) , so any WHERE,
            // AND or OR between conditions must already be in CommandText.
            Comando.CommandText += " (" + NomeCampo + " " + Operation + " @" + NomeParametro + ") ";
            // The parameter type comes from the runtime type of Valore, so Valore cannot be null
            // here.
            return AddParametro(NomeParametro, Valore.GetType(), Valore);
        }

        public bool AddValoreUpdate(string NomeCampo, Type Tipo, object Valore)
        {
            // Uses the same naming and de-duplication rule as AddFilterWhere, so a filter and an
            // update value on the same field get different parameter names.
            string NomeParametro = NomeCampo.Replace(".", "_").Replace("(", "_").Replace(")", "_");  
            if (Comando.Parameters.Contains(NomeParametro))
            {
                int index = 1;
                string nomeNuovoParametro = NomeParametro + "1";
                while (Comando.Parameters.Contains(nomeNuovoParametro))
                {
                    index++;
                    nomeNuovoParametro = NomeParametro + index.ToString();
                }
                NomeParametro = nomeNuovoParametro;
            }     
            // Appends only the assignment name = @param. Commas between assignments and the rest
            // of the UPDATE statement are left to the caller. A database type with no case here
            // appends nothing and returns true.
            switch (TipoDatabase)
            {
                case cTipoDatabase.eTipoDatabase.Access:
                    //Per la funzione dell'add parametro fa uno split sul . ora aggiungo il backstick per gestire gli spazi nei nomi dei campi.
                    if (Valore == null)
                    {
                        // A null value on Access falls back to the declared Tipo, because there is
                        // no runtime type to read. The field name is wrapped in backquotes so that
                        // names with spaces still work.
                        Comando.CommandText  += "`" + NomeCampo + "` =  @" + NomeParametro;               
                        return AddParametro(NomeParametro, Tipo, Valore);
                    }
                    if (Valore.GetType() == typeof(string))
                    {
                        Comando.CommandText += "`" + NomeCampo + "` =  @" + NomeParametro;
                        return AddParametro(NomeParametro, Valore.GetType(), Valore);
                    }
                    else
                    {
                        Comando.CommandText += "`" + NomeCampo + "` =  @" + NomeParametro;
                        // Non-string Access values also use the declared Tipo, so an int written
                        // to an Int16 column, for example, is sent as SmallInt when Tipo says
                        // Int16.
                        return AddParametro(NomeParametro, Tipo, Valore);
                    }
               case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    // On SQL Server CE, strings, dates and images get a typed parameter. Any other
                    // value gets an untyped parameter, so the provider infers its type, and a null
                    // Valore throws here.
                    if (Valore.GetType() == typeof(string) || Valore.GetType() == typeof(DateTime) || Valore is Image)
                    {                        
                        Comando.CommandText += NomeCampo + " = @" + NomeParametro;
                        return AddParametro(NomeParametro, Valore.GetType(), Valore);
                    }
                    else
                    {
                        Comando.CommandText += NomeCampo + " = @" + NomeParametro;
                        DbParameter Parametro = Comando.CreateParameter();
                        Parametro.ParameterName = NomeParametro;
                        Parametro.Value = Valore;
                        Comando.Parameters.Add(Parametro);
                    }
                    
                    break;
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                    Comando.CommandText += NomeCampo + " = @" + NomeParametro;
                    // On SQL Server, a non-null value uses its runtime type and only null uses
                    // Tipo, so the declared Tipo matters only for nulls.
                    return AddParametro(NomeParametro, Valore == null ? Tipo : Valore.GetType(), Valore);

            }
            return true;
        }

        /// <summary>
        /// Questa funzione mi aggiunge i parametri per il comando che deve essere eseguito.
        /// Ogni tipo di database ha modalità diversa di interagire con i tipi.
        /// </summary>
        /// <param name="NomeParametro"></param>
        /// <param name="TipoParametro"></param>
        /// <param name="ValoreParametro"></param>
        /// <returns></returns>
        public bool AddParametro(string NomeParametro, Type TipoParametro, object ValoreParametro)
        {
            // Chooses the provider-specific builder. An Access database reached through ODBC
            // gets an untyped parameter, with an image sent as its bytes.
            switch (TipoDatabase)
            {
                // For OLE DB Access commands this falls through to AddParametro_Access. The casts
                // in every branch assume Comando was created by Inizializza for the same
                // TipoDatabase.
                case cTipoDatabase.eTipoDatabase.Access:
                    if (Comando is System.Data.Odbc.OdbcCommand)
                    {
                        DbParameter Parametro = Comando.CreateParameter();
                        Parametro.ParameterName = NomeParametro;
                        // A null value, or an image that ImageToDB turns into null, is stored as
                        // DBNull so the provider receives a database null.
                        Parametro.Value = (ValoreParametro is Image ? ImageToDB((Image)ValoreParametro) : ValoreParametro) ?? Convert.DBNull;
                        Comando.Parameters.Add(Parametro);
                        return true;
                    }
                    return AddParametro_Access(TipoParametro, NomeParametro, ValoreParametro, (System.Data.OleDb.OleDbCommand) Comando);
                case cTipoDatabase.eTipoDatabase.SQLServer_File:
                case cTipoDatabase.eTipoDatabase.SQLServer:
                    return AddParametro_SqlServer(TipoParametro, NomeParametro, ValoreParametro, (System.Data.SqlClient.SqlCommand)Comando);
                case cTipoDatabase.eTipoDatabase.SQLServerCE:
                    return AddParametro_SqlServerCE(TipoParametro, NomeParametro, ValoreParametro, (System.Data.SqlServerCe.SqlCeCommand)Comando);
                default:
                    // An unrecognised database type is recorded through AddErrore and returns
                    // false. No parameter is added, although the caller may already have appended
                    // the placeholder text.
                    Errori.AddErrore("Errore in AddParametro(). \n Database: '" + TipoDatabase.ToString() + "' non definito");
                    return false;
            }

           
        }

        #region SQL Server
        /// <summary>
        /// Encodes an image to bytes for storage. It returns null for a null image or on any
        /// failure, and each caller turns null into DBNull.
        /// </summary>
        byte[] ImageToDB(Image image)
        {
            byte[] bArray=null;
            try
            {
                if (image == null)
                    return null;
                //Create ImageStreamObject
                using (MemoryStream Memory = new MemoryStream())
                {
                    // Looks for an installed encoder whose format matches the format the image was
                    // loaded with. When none matches, for example with an in-memory bitmap, the
                    // image is saved as JPEG.
                    var codecInfo = ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.FormatID == image.RawFormat.Guid);


                    try
                    {
                        if (codecInfo == null)
                        {
                            image.Save(Memory, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                        else if (codecInfo.FormatDescription.ToUpper() == "PNG")
                        {
                            image.Save(Memory, System.Drawing.Imaging.ImageFormat.Png);
                        }
                        else
                        {
                            image.Save(Memory, image.RawFormat);
                        }
                    }
                    catch (Exception)
                    {

                        // If saving the original fails, a fresh Bitmap copy is saved instead,
                        // using the same format choice except that a PNG copy is saved with the
                        // raw format.
                        using (var Copia = new Bitmap(image))
                        {
                            if (codecInfo == null)
                            {
                                Copia.Save(Memory, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            else
                            {
                                Copia.Save(Memory, image.RawFormat);
                            }
                        }

                    }
                    Memory.Position = 0;
                    // ToArray copies the whole stream, so the bytes are complete whatever the
                    // stream position is.
                    bArray = Memory.ToArray();
                }           

                return bArray;
            }
            catch (Exception ex)
            {
                Errori.Errore(52, ex.Message);
                return null;
            }

        }
        #endregion

        #region ACCESS
        /// <summary>
        /// Chooses the OleDbType from the simple type name, for example Int32 gives Integer and
        /// TimeSpan gives DBTime. An unlisted type logs an error and returns false, and any
        /// exception, including one from a null Tipo, is logged and returns false.
        /// </summary>
        bool AddParametro_Access(Type Tipo, string NomeParametro, object ValoreParametro, System.Data.OleDb.OleDbCommand Comando)
        {
            try
            {
                System.Data.OleDb.OleDbParameter Parametro;
                switch (Tipo.Name)
                {
                    case "Int16":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.SmallInt);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Int32":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.Integer);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Int64":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.BigInt);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "DateTime":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.Date);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Single":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.Single);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Double":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.Double);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    // A TimeSpan is declared as a time parameter here.
                    case "TimeSpan":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.DBTime);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "char":
                    case "Char":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.Char);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "string":
                    case "String":
                        // Strings are sent as OleDbType.Char. The separate
                        // ConvertDbType_Type_To_Ole mapping uses WChar instead.
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.Char);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro; 
                        break;
                    case "bool":
                    case "Boolean":
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.Boolean);
                        Parametro.Value = ValoreParametro;
                        Comando.Parameters.Add(Parametro);
                        break;
                    case "Bitmap":
                    case "Image":                    
                        byte[] bArray = null;
                        Image image = (Image)ValoreParametro;
                        // A null image skips encoding, so the parameter below becomes DBNull, and
                        // IsNullable is set so that null is accepted.
                        if (image != null)
                        {
                            bArray = ImageToDB(image);
                        }
                        Parametro = new System.Data.OleDb.OleDbParameter(NomeParametro, System.Data.OleDb.OleDbType.LongVarBinary);
                        Parametro.IsNullable = true;
                        if (bArray == null)
                        {
                            Comando.Parameters.Add(Parametro).Value = Convert.DBNull;
                        }
                        else
                        {
                            Comando.Parameters.Add(Parametro).Value = bArray;
                        }
                        break;
                    default:
                        string Errore = "Il seguente tipo di dati non è previsto nella libreria: '" + Tipo.Name + "'";
                        Errore += "\rContattare l'autore per un aggiornamento";
                        Errori.Errore(114, Errore);
                        return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                Errori.Errore(43, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Converte una variabile System.Type in una DBType per poterla passare al metodo AddParametro e passarela al comando.
        /// </summary>
        /// <param name="Tipo"></param>
        /// <returns></returns>
        internal static System.Data.OleDb.OleDbType ConvertDbType_Type_To_Ole(System.Type Tipo)
        {
            try
            {
                switch (Tipo.Name)
                {
                    case "Int16":
                        return System.Data.OleDb.OleDbType.SmallInt;              
                    case "Int32":
                        return System.Data.OleDb.OleDbType.Integer;                
                    case "Int64":
                        return System.Data.OleDb.OleDbType.BigInt;                  
                    case "DateTime":
                        return System.Data.OleDb.OleDbType.Date;
                    case "Single":
                        return System.Data.OleDb.OleDbType.Single;               
                   case "Double":
                        return System.Data.OleDb.OleDbType.Double;         
                    case "TimeSpan":
                        return System.Data.OleDb.OleDbType.Integer;                        
                    case "char":
                    case "Char":
                        return System.Data.OleDb.OleDbType.Char;              
                    case "string":
                    case "String":
                        return System.Data.OleDb.OleDbType.WChar;
                    case "bool":
                    case "Boolean":
                        return System.Data.OleDb.OleDbType.Boolean;                                                         
                    case "Bitmap":
                    case "Image":
                        return System.Data.OleDb.OleDbType.Binary;  
                    case "UInt32":
                        return System.Data.OleDb.OleDbType.UnsignedInt;                    
                    default:
                        // OleDbType.Error is the result for an unlisted type, so callers must test
                        // for it rather than expect an exception.
                        return System.Data.OleDb.OleDbType.Error;
                }
            }
            catch (Exception)
            {
                return System.Data.OleDb.OleDbType.Error;
            }

        }


        #endregion
        
        #region SQLServer        
        /// <summary>
        /// Maps the simple type name to a SqlDbType and attaches the value. Unlisted types log an
        /// error and return false, and exceptions are logged and return false.
        /// </summary>
        bool AddParametro_SqlServer(Type Tipo, string NomeParametro, object ValoreParametro, System.Data.SqlClient.SqlCommand Comando)
        {
            try
            {
                System.Data.SqlClient.SqlParameter Parametro;
                switch (Tipo.Name)
                {              
                    case "DateTime":
                        // A DateTime is sent as SqlDbType.DateTime, so the time of day is kept.
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.DateTime);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Single":
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.Real);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Double":
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.Float);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Int16":
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.SmallInt);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Int32":
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.Int);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Int64":
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.BigInt);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "char":
                    case "Char":
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.Char);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "string":
                    case "String":
                        // The cast and the Length call need a non-null string, otherwise the
                        // exception is caught and the method returns false. For example, a length
                        // of 3999 gives NVarChar and a length of 4000 or more gives NText.
                        if (((string)ValoreParametro).Length < 4000)
                        {
                            Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.NVarChar);
                        }
                        else
                        {
                            Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.NText);
                        }
                        
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro; 
                        break;
                    case "bool":
                    case "Boolean":
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.Bit);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Bitmap":
                    case "Image":
                        // A null image gives a null array from ImageToDB, so the parameter is
                        // stored as DBNull.
                        byte[] bArray = ImageToDB((Image)ValoreParametro);
                        Parametro = new System.Data.SqlClient.SqlParameter(NomeParametro, System.Data.SqlDbType.Image);
                        Parametro.IsNullable = true;
                        if (bArray == null)
                        {
                            Comando.Parameters.Add(Parametro).Value = Convert.DBNull;
                        }
                        else
                        {
                            Comando.Parameters.Add(Parametro).Value = bArray;
                        }
                        break;
                    default:
                        string Errore = "Il seguente tipo di dati non è previsto nella libreria: '" + Tipo.Name + "'";
                        Errore += "\rContattare l'autore per un aggiornamento";
                        Errori.Errore(115, Errore);
                         return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                Errori.Errore(44, ex.Message);
                return false;
            }
        }
        #endregion

        #region Sql Server CE
        /// <summary>
        /// Same mapping as the SQL Server version, using SqlCe parameters, plus TimeSpan, which is
        /// sent as SqlDbType.Time. Unlisted types and exceptions are logged and return false.
        /// </summary>
        bool AddParametro_SqlServerCE(Type Tipo, string NomeParametro, object ValoreParametro, System.Data.SqlServerCe.SqlCeCommand Comando)
        {
            try
            {
                System.Data.SqlServerCe.SqlCeParameter Parametro;
                switch (Tipo.Name)
                {
                    case "TimeSpan":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.Time);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "DateTime":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.DateTime);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Single":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.Real);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Double":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.Float);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Int16":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.SmallInt);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Int32":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.Int);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Int64":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.BigInt);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "char":
                    case "Char":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.Char);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "string":
                    case "String":
                        // Uses the same 4000-character threshold as SQL Server, so a string of
                        // 4000 characters or more is sent as NText, and a null string ends in the
                        // catch block.
                        if (((string)ValoreParametro).Length < 4000)
                        {
                            Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.NVarChar);
                        }
                        else
                        {
                            Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.NText);
                        }

                        Comando.Parameters.Add(Parametro).Value = ValoreParametro; 
                        break;
                    case "bool":
                    case "Boolean":
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.Bit);
                        Comando.Parameters.Add(Parametro).Value = ValoreParametro;
                        break;
                    case "Bitmap":
                    case "Image":                    
                        byte[] bArray = ImageToDB((Image)ValoreParametro);
                        Parametro = new System.Data.SqlServerCe.SqlCeParameter(NomeParametro, System.Data.SqlDbType.Image);
                        Parametro.IsNullable = true;
                        if (bArray == null)
                        {
                            Comando.Parameters.Add(Parametro).Value = Convert.DBNull;
                        }
                        else
                        {
                            Comando.Parameters.Add(Parametro).Value = bArray;
                        }
                        break;
                    default:
                        string Errore = "Il seguente tipo di dati non è previsto nella libreria: '" + Tipo.Name + "'";
                        Errore += "\rContattare l'autore per un aggiornamento";
                        Errori.Errore(116, Errore);
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Errori.Errore(45, ex.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Dispose delle classi DAta_AccessBase
        /// </summary>
        public void Dispose()
        {
            // The reader is closed before the command is disposed, and Comando is set to null, so
            // the ChiudiComando call inside ChiudiConnessione below returns at once.
            if (Comando != null)
            {
                if (Risultati != null)
                {
                    this.Risultati.Close();
                }
                Comando.Dispose();
                Comando = null;
            }
            // Only a connection this instance created is closed and disposed. A connection passed
            // in by the caller stays open and remains the caller's to manage.
            if (this.Connessione != null && GestiscoConnessione)
            {
                this.ChiudiConnessione();
                this.Connessione.Dispose();
                this.Connessione = null;
            }
        }
       
        /// <summary>
        /// Esegue il comando
        /// </summary>
        /// <returns></returns>
        public bool EseguiComando()
        {
            // Runs the current Comando. It returns true on success, false on a logged failure, and
            // rethrows only conflict exceptions.
            try
            {
                bool Ok = true;                
                if (!ApriConnessioneChiusa())
                {
                    return false;
                }
                // An owned transaction is started only for text commands that do not start with
                // SELECT. Stored procedures and SELECTs run without one unless the caller supplied
                // a transaction.
                if (GestiscoTransazione)
                {
                    if (Comando.CommandType == CommandType.Text)
                    {
                        // TrimStart with an empty array removes leading white space, and
                        // upper-casing lets select match as well, so    select * from T counts as
                        // a SELECT.
                        if (!Comando.CommandText.ToUpper().TrimStart(new char[0]).StartsWith("SELECT"))
                        {
                            if (!cSetup._IsolationLevel.HasValue)
                            {
                                Transazione = Connessione.BeginTransaction();
                            }
                            else
                            {
                                Transazione = Connessione.BeginTransaction(cSetup._IsolationLevel.Value);
                            }
                            
                        }
                    }
                }
                // Attaches either the transaction just started or one supplied by the caller, so a
                // command run inside a caller's transaction takes part in it.
                if (Transazione != null)
                {
                    Comando.Transaction = Transazione;                      
                }
                // A reader left open by an earlier SELECT is closed first, because most providers
                // do not allow another command on a connection while a reader is open.
                if (Risultati != null)
                {
                    if (!Risultati.IsClosed)
                    {
                        Risultati.Close();
                    }
                }
                if (Comando.CommandType == CommandType.Text)
                {
                    // A SELECT keeps its reader open in Risultati and is not committed. The caller
                    // reads it and then calls ChiudiComando or Dispose to close it.
                    if (Comando.CommandText.ToUpper().TrimStart(new char[0]).StartsWith("SELECT"))
                    {
                       switch (TipoDatabase)
                        {
                            case cTipoDatabase.eTipoDatabase.SQLServer_File:
                            case cTipoDatabase.eTipoDatabase.SQLServer:
                               Risultati = ((System.Data.SqlClient.SqlCommand)Comando).ExecuteReader();
                                break;
                            case cTipoDatabase.eTipoDatabase.SQLServerCE:
                                Risultati = ((System.Data.SqlServerCe.SqlCeCommand)Comando).ExecuteReader();
                                break;
                            case cTipoDatabase.eTipoDatabase.Access:
                                Risultati = Comando.ExecuteReader();
                                break;
                       }
                       Ok =  Risultati != null;
                    }
                    else
                    {
                        Comando.ExecuteNonQuery();
                        Ok = true;
                    }
                }
                else
                {
                    Comando.ExecuteNonQuery();
                    Ok = true;
                }
                // Only an owned transaction is committed or rolled back here. A caller-supplied
                // transaction is attached but left for the caller to finish.
                if (Ok)
                {
                    if (GestiscoTransazione && Transazione != null)
                    {
                        Transazione.Commit();
                    }
                }
                else
                {
                    if (GestiscoTransazione && Transazione != null)
                    {
                        Transazione.Rollback();
                    }
                }                
                return Ok;
            }
            catch (Exception ex)
            {
                if (GestiscoTransazione && Transazione != null)
                {
                    Transazione.Rollback();
                }
                // Conflict exceptions, as judged by DBObject_Utils.ConflittoException, are
                // rethrown after the rollback so the caller can handle them. Every other exception
                // is logged together with the command text and gives false.
                if (DBObject_Utils.ConflittoException(ex))
                {
                    throw;
                }
                else
                {
                    Errori.Errore(47, "Comando:'" + Comando.CommandText + "'\r\r" + ex.Message);
                    return false;
                }
            }
            finally
            {
                // Runs on every path, so an owned transaction never outlives a single call, and
                // the next call to EseguiComando starts a new one.
                if (GestiscoTransazione && Transazione != null)
                {
                    Transazione.Dispose();
                    Transazione=null;
                }
            }
        }
        #endregion
    }
}
