using System;
using System.Reflection;

namespace AlleMex.ObjectDBAccess
{
    /// <summary>
    /// Descrizione testuale di un valore di enumerazione.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class StringValueAttribute : Attribute
    {
        public string Value { get; private set; }

        public StringValueAttribute(string Value)
        {
            this.Value = Value;
        }
    }

    /// <summary>
    /// Passa da un valore di enumerazione alla sua descrizione [StringValue] e viceversa.
    /// </summary>
    public static class StringEnum
    {
        /// <summary>
        /// La descrizione del valore, o null se il valore non ne ha una.
        /// </summary>
        public static string GetStringValue(Enum Valore)
        {
            FieldInfo FI = Valore.GetType().GetField(Valore.ToString());
            if (FI == null)
                return null;
            var Attributi = (StringValueAttribute[])FI.GetCustomAttributes(typeof(StringValueAttribute), false);
            return Attributi.Length > 0 ? Attributi[0].Value : null;
        }

        /// <summary>
        /// Il valore dell'enumerazione che ha la descrizione data (senza distinzione di maiuscole).
        /// </summary>
        public static object Parse(Type TipoEnum, string Descrizione)
        {
            foreach (FieldInfo FI in TipoEnum.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var Attributi = (StringValueAttribute[])FI.GetCustomAttributes(typeof(StringValueAttribute), false);
                if (Attributi.Length > 0 && string.Equals(Attributi[0].Value, Descrizione, StringComparison.OrdinalIgnoreCase))
                    return FI.GetValue(null);
            }
            throw new ArgumentException("Descrizione '" + Descrizione + "' non trovata in " + TipoEnum.Name);
        }
    }
}
