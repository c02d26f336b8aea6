/*
 * Checks that the engine is told apart from the connection string alone, and that InizializzaDLL
 * sets the message level and the command type of a new DB_AccessBase. All test classes share one
 * xUnit collection, so they run one at a time over cSetup's static settings.
 */
using AlleMex.ObjectDBAccess;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

public class ConfigurazioneTest
{
    [Theory]
    [InlineData("Data Source=/tmp/archivio.sdf", cTipoDatabase.eTipoDatabase.SQLServerCE)]
    [InlineData(@"C:\dati\archivio.mdb", cTipoDatabase.eTipoDatabase.Access)]
    [InlineData(@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=C:\dati\archivio.accdb", cTipoDatabase.eTipoDatabase.Access)]
    [InlineData(@"Data Source=(LocalDB)\MSSQLLocalDB;AttachDbFilename=C:\dati\archivio", cTipoDatabase.eTipoDatabase.SQLServer_File)]
    [InlineData("Server=localhost;Initial Catalog=Archivio;Integrated Security=True", cTipoDatabase.eTipoDatabase.SQLServer)]
    [InlineData("", cTipoDatabase.eTipoDatabase.Nessuno)]
    [InlineData("archivio.txt", cTipoDatabase.eTipoDatabase.Nessuno)]
    public void IlMotoreSiDeduceDallaStringa(string Stringa, cTipoDatabase.eTipoDatabase Atteso)
    {
        Assert.Equal(Atteso, cTipoDatabase.CalcolaTipoDataBase(Stringa));
    }

    [Fact]
    public void InizializzaDLLImpostaStringaMotoreELivello()
    {
        cSetup.InizializzaDLL("Data Source=/tmp/a.sdf", eTipoMessaggi.Debug);
        Assert.Equal(eTipoMessaggi.Debug, cSetup.TipoMessaggi);
        // The command type follows the connection string in force when DB_AccessBase is built: the
        // .sdf string gives a SqlCeCommand, and once it is replaced by a DSN string a new instance
        // gives an OdbcCommand.
        Assert.IsType<System.Data.SqlServerCe.SqlCeCommand>(new DB_AccessBase().Comando);
        cSetup.StringaDiConnessione = "DSN=Archivio";
        var Odbc = new DB_AccessBase();
        Assert.IsType<System.Data.Odbc.OdbcCommand>(Odbc.Comando);
        Assert.True(Odbc.AddParametro("Id", typeof(int), 1));
    }
}
