using System;

namespace AlleMex.ObjectDBAccess
{
    /// <summary>
    /// Motori di database gestiti e riconoscimento del motore da una stringa di connessione o dal
    /// nome di un file di archivio.
    /// </summary>
    public static class cTipoDatabase
    {
        public enum eTipoDatabase
        {
            [StringValue("Nessuno")]
            Nessuno = 0,
            [StringValue("Microsoft Access")]
            Access = 1,
            [StringValue("Microsoft SQL Server")]
            SQLServer = 2,
            [StringValue("Microsoft SQL Server Compact")]
            SQLServerCE = 3,
            [StringValue("Microsoft SQL Server (file .mdf)")]
            SQLServer_File = 4
        }

        /// <summary>
        /// .mdb o stringa OLE DB/ODBC: Access; .sdf: SQL Server Compact; .mdf o AttachDbFilename:
        /// SQL Server su file; un server o un Initial Catalog: SQL Server; altrimenti Nessuno.
        /// </summary>
        public static eTipoDatabase CalcolaTipoDataBase(string StringaDiConnessione)
        {
            if (string.IsNullOrEmpty(StringaDiConnessione))
                return eTipoDatabase.Nessuno;

            string S = StringaDiConnessione.ToUpper();
            if (S.Contains(".MDB"))
                return eTipoDatabase.Access;
            if (S.Contains(".SDF"))
                return eTipoDatabase.SQLServerCE;
            if (S.Contains(".MDF") || S.Contains("ATTACHDBFILENAME"))
                return eTipoDatabase.SQLServer_File;
            if (S.Contains("PROVIDER") || S.Contains("OLEDB") || S.Contains("ACE.") || S.Contains("DSN="))
                return eTipoDatabase.Access;
            if (S.Contains("INITIAL CATALOG") || S.Contains("SERVER") || S.Contains("DATA SOURCE"))
                return eTipoDatabase.SQLServer;
            return eTipoDatabase.Nessuno;
        }
    }
}
