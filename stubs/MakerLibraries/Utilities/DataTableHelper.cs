// Stand-in for the maker's shared library (namespace EVBERO.Utilities), written from its callers.
using System.Data;
using System.Globalization;
using System.Reflection;

namespace EVBERO.Utilities
{
    public static class DataTableHelper
    {
        public static List<T> ToList<T>(this DataTable table) where T : new()
        {
            var list = new List<T>();
            if (table == null)
            {
                return list;
            }

            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite)
                .ToList();

            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (DataColumn column in table.Columns)
                {
                    var property = properties.FirstOrDefault(p => string.Equals(p.Name, column.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (property == null)
                    {
                        continue;
                    }
                    property.SetValue(item, ConvertValue(row[column], property.PropertyType));
                }
                list.Add(item);
            }
            return list;
        }

        private static object ConvertValue(object value, Type targetType)
        {
            if (value == null || value == DBNull.Value)
            {
                return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
            }

            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                if (value is string text)
                {
                    return Enum.Parse(type, text, true);
                }
                return Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
