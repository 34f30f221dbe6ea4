/*
 * Joins a list of strings into one text with one item per line, separated by CRLF.
 */
using System;
using System.Collections.Generic;

namespace DorveLio.Common
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class Method
    {
        /// <summary>
        /// 字符串集合转为一个字符串（每项一行）
        /// </summary>
        public static string ToListString(List<string> list)
        {
            return string.Join("\r\n", list);
        }
    }
}
