/*
 * Shared conversion helpers. They write JSON with a fixed date format, encrypt and decrypt text
 * with DES through Base64 using a key and IV held in the class, and map each row of a DataTable
 * onto a new object by matching property names to column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace DorveLio.Help
{
    /// <summary>
    /// JSON 序列化
    /// </summary>
    public static class JsonHelper
    {
        public static string ToJson(object obj)
        {
            // Every DateTime is written as year-month-day and 24-hour time to the second, so
            // milliseconds and time zone are dropped.
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss" });
        }
    }

    /// <summary>
    /// DES 加密解密（Base64）
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// DES needs an 8-byte key and an 8-byte IV. Each of these ASCII strings yields exactly 8
        /// bytes.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("DorveLio");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("CRM@2019");

        public static string DESEncrypt(string text)
        {
            using (var des = new DESCryptoServiceProvider())
            {
                byte[] input = Encoding.UTF8.GetBytes(text ?? "");
                // The default CBC mode with PKCS7 padding rounds the output up to a multiple of 8
                // bytes. For example, 5 UTF-8 bytes give 8 bytes, or 12 Base64 characters. Empty
                // input still gives one 8-byte block.
                byte[] output = des.CreateEncryptor(Key, IV).TransformFinalBlock(input, 0, input.Length);
                return Convert.ToBase64String(output);
            }
        }

        public static string DESDecrypt(string text)
        {
            using (var des = new DESCryptoServiceProvider())
            {
                // Text that is not valid Base64 throws FormatException here, and nothing in this
                // method catches it.
                byte[] input = Convert.FromBase64String(text ?? "");
                byte[] output = des.CreateDecryptor(Key, IV).TransformFinalBlock(input, 0, input.Length);
                return Encoding.UTF8.GetString(output);
            }
        }
    }

    /// <summary>
    /// DataSet 转实体集合（列名对应属性名）
    /// </summary>
    public static class DataSetToListHelpr
    {
        public static IList<T> DataSetToIList<T>(DataSet ds, int tableIndex) where T : new()
        {
            var list = new List<T>();
            // A null DataSet or an out-of-range table index gives an empty list, not an error.
            if (ds == null || ds.Tables.Count <= tableIndex) return list;
            DataTable dt = ds.Tables[tableIndex];
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (DataRow row in dt.Rows)
            {
                T item = new T();
                foreach (PropertyInfo p in props)
                {
                    // The column lookup ignores case. A missing column, a DBNull cell or a
                    // read-only property leaves that property at its default.
                    if (!dt.Columns.Contains(p.Name) || row[p.Name] == DBNull.Value || !p.CanWrite) continue;
                    // Nullable properties convert to their underlying type, so an int column
                    // filling an int? goes through Convert.ChangeType to int. Strings use
                    // ToString, which fits any column type. A value that cannot convert throws.
                    Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    p.SetValue(item, type == typeof(string) ? row[p.Name].ToString() : Convert.ChangeType(row[p.Name], type), null);
                }
                list.Add(item);
            }
            return list;
        }
    }
}
