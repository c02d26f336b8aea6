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

/// <summary>
/// Answers the windows that open while an action runs: a message box gets Risposta and its text
/// is kept; any other window on top gets the next of Passi. Nothing is left open.
/// </summary>
static class Finestre
{
    static readonly FieldInfo Testo = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
        .GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);

    public static List<string> Rispondi(Action Azione, DialogResult Risposta = DialogResult.OK, params Action<Form>[] Passi)
    {
        var Testi = new List<string>();
        var DaFare = new Queue<Action<Form>>(Passi);
        var Occupate = new HashSet<Form>();
        int Attese = 0;
        Exception Errore = null;
        EventHandler Turno = null;
        // A timer does not tick again while its own handler runs, so each step gets a timer of its
        // own for the windows that open inside it.
        Turno = (s, e) =>
        {
            var Sopra = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (Sopra == null || Occupate.Contains(Sopra))
                return;
            if (Sopra.GetType() == Testo.DeclaringType)
            {
                Testi.Add((string)Testo.GetValue(Sopra));
                Sopra.DialogResult = Risposta;
            }
            else if (DaFare.Count > 0)
            {
                Occupate.Add(Sopra);
                using (var Interno = new Timer { Interval = 50 })
                {
                    Interno.Tick += Turno;
                    Interno.Start();
                    try { DaFare.Dequeue()(Sopra); }
                    catch (Exception Ex) { Errore = Ex; Sopra.DialogResult = DialogResult.Cancel; }
                }
                Occupate.Remove(Sopra);
            }
            else if (++Attese > 100)
                Sopra.DialogResult = DialogResult.Cancel;
        };
        using (var Timer = new Timer { Interval = 50 })
        {
            Timer.Tick += Turno;
            Timer.Start();
            Azione();
        }
        if (Errore != null)
            throw new Exception("A step on a window failed", Errore);
        Assert.Empty(DaFare);
        return Testi;
    }

    public static T Controllo<T>(Form Finestra, string Nome) where T : Control
    {
        return (T)Finestra.Controls.Find(Nome, true).Single();
    }

    public static void Clic(Control Controllo)
    {
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Controllo, new object[] { EventArgs.Empty });
    }

    /// <summary>In a file dialog: keeps the offered filters, writes the file's path as its name and presses Open.</summary>
    public static Action<Form> ScegliFile(string Percorso, List<string> Filtri = null)
    {
        return Dialogo =>
        {
            var Tutti = new List<Control>();
            var DaVedere = new Stack<Control>(Dialogo.Controls.Cast<Control>());
            while (DaVedere.Count > 0)
            {
                var C = DaVedere.Pop();
                Tutti.Add(C);
                foreach (Control Figlio in C.Controls)
                    DaVedere.Push(Figlio);
            }
            var Combo = Tutti.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ToList();
            Filtri?.AddRange(Combo.Single(c => c.DropDownStyle == ComboBoxStyle.DropDownList).Items.Cast<object>().Select(i => i.ToString()));
            Combo.Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Percorso;
            Tutti.OfType<Button>().Single(b => b.Text.Contains("Open")).PerformClick();
        };
    }
}
