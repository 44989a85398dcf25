/*
 * Keeps string settings as key/value rows of a DataSet holding one table with the string columns
 * "types" (the key) and "values", loaded from and saved to an XML file. The constructor keeps the
 * file's data only if it has exactly one table with those two columns in that order; a missing,
 * unreadable or differently shaped file is replaced by an empty "Settings" table. GetValue and
 * SetValue scan the rows for the first matching key, and changes stay in memory until Save writes
 * the whole set back to the same file.
 */
using System;
using System.IO;
using System.Data;

namespace TCPUDP {
    /// <summary>
    /// 存放连接信息等设置，可扩展
    /// </summary>
    internal class MySettings {
        /// <summary>
        /// 内存数据集
        /// </summary>
        private DataSet ds;

        private string fileName;

        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <param name="fileName"></param>
        internal MySettings(string fileName) {
            bool isValidDataSet = false;
            this.fileName = fileName;
            try {//读取配置文件
                if (File.Exists(fileName)) {
                    ds = new DataSet("MySettings");
                    ds.ReadXml(fileName);
                    if (ds.Tables.Count == 1 &&
                        ds.Tables[0].Columns.Count == 2 &&
                        ds.Tables[0].Columns[0].ColumnName == "types" &&
                        ds.Tables[0].Columns[1].ColumnName == "values") {
                        isValidDataSet = true;
                    }
                }
            }
            catch {
            }
            // After this block ds is never null: it holds either the checked file content or a
            // fresh empty table.
            if (!isValidDataSet) {
                ds = new DataSet("MySettings");
                DataTable dt = new DataTable("Settings");
                dt.Columns.Add("types", Type.GetType("System.String"));
                dt.Columns.Add("values", Type.GetType("System.String"));
                ds.Tables.Add(dt);
            }
        }

        /// <summary>
        /// 获取某类型的值
        /// </summary>
        /// <param name="types">类型</param>
        /// <returns>没有找到返回null</returns>
        internal string GetValue(string types) {
            // Errors are swallowed and read as not found, so null stands for both a missing key
            // and a failed lookup.
            try {
                if (ds != null) {
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        if (row["types"].ToString() == types) {
                            return row["values"].ToString();
                        }
                    }
                }
            }
            catch {
            }
            return null;
        }

        /// <summary>
        /// 设置一个值
        /// </summary>
        /// <param name="types">类型</param>
        /// <param name="values">值</param>
        internal void SetValue(string types, string values) {
            try {
                if (ds != null) {
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        // Only the first row with this key is updated; a key found nowhere gets a
                        // new row.
                        if (row["types"].ToString() == types) {
                            //找到相同的，替换
                            row["values"] = values;
                            return;
                        }
                    }
                    //新的数据
                    DataRow newRow = ds.Tables[0].NewRow();
                    newRow["types"] = types;
                    newRow["values"] = values;
                    ds.Tables[0].Rows.Add(newRow);
                }
            }
            catch {
            }
        }

        /// <summary>
        /// 保存配置
        /// </summary>
        internal void Save() {
            try {
                if (ds != null) {
                    // Write errors are ignored, so the caller cannot tell a failed save from a
                    // good one.
                    ds.WriteXml(fileName);
                }
            }
            catch {
            }
        }
    }
}
