using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlleMex.ObjectDBAccess;
using Xunit;

/// <summary>A new .sdf file in the temporary folder, with the tables of the mapped classes, set up as the library's archive.</summary>
sealed class Archivio : IDisposable
{
    public readonly string File = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");
    public readonly string Connessione;

    public Archivio(eTipoMessaggi Livello = eTipoMessaggi.Critici)
    {
        Connessione = "Data Source=" + File;
        cSetup.InizializzaDLL(Connessione, Livello);
        Assert.True(DBObject_Utils.CreaAggiornaDatabase(Connessione, ""));
    }

    /// <summary>Runs a command of the test's own; for a query, the first column of every row.</summary>
    public List<object> Leggi(string Sql)
    {
        using (var DB = new DB_AccessBase(Connessione))
        {
            DB.Comando.CommandText = Sql;
            Assert.True(DB.EseguiComando());
            var Righe = new List<object>();
            while (DB.Risultati?.Read() == true)
                Righe.Add(DB.Risultati[0]);
            return Righe;
        }
    }

    public void Dispose()
    {
        System.IO.File.Delete(File);
    }
}

/// <summary>Answers the message boxes that open while an action runs, and keeps their texts.</summary>
static class MessaggiBox
{
    static readonly FieldInfo Testo = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
        .GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);

    public static List<string> Rispondi(Action Azione, DialogResult Risposta = DialogResult.OK)
    {
        var Testi = new List<string>();
        using (var Timer = new Timer { Interval = 50 })
        {
            Timer.Tick += (s, e) =>
            {
                foreach (var Box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType() == Testo.DeclaringType).ToList())
                {
                    Testi.Add((string)Testo.GetValue(Box));
                    Box.DialogResult = Risposta;
                }
            };
            Timer.Start();
            Azione();
        }
        return Testi;
    }
}
