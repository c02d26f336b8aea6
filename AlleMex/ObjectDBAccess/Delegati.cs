/*
 * Declares delegates for a generic change event and for a DBObject reporting which named property
 * changed.
 */
using dao;
using AlleMex.ObjectDBAccess;
using AlleMex.ObjectDBAccess.Properties;
using System;
using System.Windows.Forms;
namespace AlleMex.ObjectDBAccess
{
    public delegate void Cambio(object sender, EventArgs e);
    public delegate void ModificaProprieta(DBObject sender, string PropertyName);
}
