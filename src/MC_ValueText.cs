/*
 * Format and TryParse form a round trip: values are written as culture-invariant text and read
 * back into the field's type.
 */
using System;
using System.Globalization;

namespace GarneNo
{
    // Writes and reads the textfields that carry every edited value.
    public static class MC_ValueText
    {
        public static string Format(object value)
        {
            if (value == null) return "";
            // "R" keeps enough digits that parsing gives back the same float.
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            // Written as "x,y,z", the same order TryParse splits.
            if (value is UnityEngine.Vector3) { UnityEngine.Vector3 v = (UnityEngine.Vector3)value; return v.x.ToString("R", CultureInfo.InvariantCulture) + "," + v.y.ToString("R", CultureInfo.InvariantCulture) + "," + v.z.ToString("R", CultureInfo.InvariantCulture); }
            UnityEngine.GameObject g = value as UnityEngine.GameObject;
            // A destroyed object writes as an empty string.
            if ((object)g != null) return g ? g.name : "";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static bool TryParse(Type type, string text, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(float)) value = float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                else if (type == typeof(int)) value = int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                else if (type == typeof(bool)) value = bool.Parse(text);
                else if (type == typeof(string)) value = text;
                else if (type == typeof(UnityEngine.Vector3)) { string[] p = text.Split(','); value = new UnityEngine.Vector3(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture), float.Parse(p[2], CultureInfo.InvariantCulture)); }
                else if (type.IsEnum) value = Enum.Parse(type, text);
                else if (type == typeof(UnityEngine.GameObject))
                {
                    // Empty text means no object; any other text is looked up by name among FX
                    // items.
                    value = string.IsNullOrEmpty(text) ? null : GarneNo.Database.MC_DatabaseMaster._instance.GetItemByName(text, AssetType.FX, true) as UnityEngine.GameObject;
                    // A name that matches no FX item fails rather than clearing the field.
                    if (value == null && !string.IsNullOrEmpty(text)) return false;
                }
                else return false;
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
