/*
 * Writes customer-related rows. It inserts a default location point for a newly created record. It
 * also replaces a customer's whole product usage list in one ExecuteSqlTranParas batch, optionally
 * followed by an operation-log entry. SqlNull routes values through BLL_CRMService.SqlNull before
 * they become SQL parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DorveLio.Module;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        private object SqlNull(object value) => BLL_CRMService.SqlNull(value);

        /// <summary>
        /// 新建客户时保存地址的默认点位
        /// </summary>
        public void InsertDefaultPoint(int FObject, int FBillID, string Address, string Province, string City, string County)
        {
            // Joins the region parts with commas, so "P","C","X" becomes "P,C,X", and forwards to
            // the four-argument overload.
            InsertDefaultPoint(FObject, FBillID, Address, Province + "," + City + "," + County);
        }

        /// <summary>
        /// 执行新建客户，人员时候去保存地址的默认点位
        /// </summary>
        public void InsertDefaultPoint(int FObject, int FBillID, string Address, string Region)
        {
            // Each call inserts a new row named 默认点位 with FBan 0, so calling it twice for the same
            // object gives two default points.
            string sql = "insert into crm_LocationPoint(FObject,FBillID,FLocation,FCustomName,FBan) values(@FObject,@FBillID,@FLocation,'默认点位',0)";
            sqlHelper.ExecuteNonQuery(sql, new SqlParameter[] { new SqlParameter("@FObject", FObject), new SqlParameter("@FBillID", FBillID), new SqlParameter("@FLocation", SqlNull(Address)) });
        }

        /// <summary>
        /// 保存客户产品使用（按客户整体替换）
        /// </summary>
        /// <param name="FCustID">客户ID</param>
        /// <param name="JsonData">[{FModel,FQty,FRemark}]</param>
        /// <param name="FUserID">操作人ID</param>
        /// <param name="InserLog">是否写操作日志</param>
        public string SaveCustProductUsage(long FCustID, string JsonData, int FUserID, bool InserLog = true)
        {
            // Each key pairs a fresh Guid with its SQL text, so identical statements still get
            // distinct keys; every statement is handed together to ExecuteSqlTranParas.
            Dictionary<Object[], SqlParameter[]> m_Info = new Dictionary<object[], SqlParameter[]>();
            // The delete is added first so the inserts below replace the customer's rows rather
            // than add to them. Null or empty JsonData becomes "[]", which leaves only the delete
            // and clears the list.
            m_Info.Add(new Object[] { Guid.NewGuid(), "delete from crm_CustProductUsage where FCustID=@FCustID" }, new SqlParameter[] { new SqlParameter("@FCustID", FCustID) });
            JArray jarry = (JArray)JsonConvert.DeserializeObject(string.IsNullOrEmpty(JsonData) ? "[]" : JsonData);
            for (int i = 0; i < jarry.Count; i++)
            {
                // Rows whose FModel is missing or an empty string are skipped silently, so
                // [{"FModel":""}] inserts nothing.
                if (jarry[i]["FModel"] == null || jarry[i]["FModel"].ToString() == "") continue;
                m_Info.Add(new Object[] { Guid.NewGuid(), "insert into crm_CustProductUsage(FCustID,FModel,FQty,FRemark,FUserID,FDate) values(@FCustID,@FModel,@FQty,@FRemark,@FUserID,getdate())" },
                    new SqlParameter[] {
                        new SqlParameter("@FCustID", FCustID),
                        new SqlParameter("@FModel", jarry[i]["FModel"].ToString()),
                        new SqlParameter("@FQty", SqlNull(jarry[i]["FQty"])),
                        new SqlParameter("@FRemark", SqlNull(jarry[i]["FRemark"])),
                        new SqlParameter("@FUserID", FUserID)
                    });
            }
            string ErrerMessage = sqlHelper.ExecuteSqlTranParas(m_Info);
            // The log entry is written only when the batch returned exactly "OK" and InserLog is
            // true; the batch's message is returned either way.
            if (ErrerMessage == "OK" && InserLog)
            {
                OperationLog((int)EnumBillKey.CRM_Customer, FCustID.ToString(), FUserID, "编辑产品使用情况");
            }
            return ErrerMessage;
        }
    }
}
