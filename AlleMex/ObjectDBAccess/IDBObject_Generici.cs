using dao;
using AlleMex.ObjectDBAccess;
namespace AlleMex.ObjectDBAccess
{
    //Da implementare agli oggetti Generici
    //BIT (1) [TRUE - FALSE]
    internal interface IDBObject_Generici
    {
         bool Modificato { get; set; }
         bool PreSalvataggio();
    }
}
