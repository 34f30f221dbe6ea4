/*
 * Manages CRM roles: the crm_Role rows, their per-bill permission rows in crm_RolePower keyed by
 * role FID, and their members in crm_RoleUser. Reads return DataSets from
 * SqlServerHelper.GetDataSet. Writes collect statements in a dictionary keyed by a new Guid plus
 * the SQL text and pass it to ActionSaveData or ExecuteSqlTranParas, so each save runs in a single
 * transaction. Save creates or renames a role and seeds permissions for a new one, SaveDetailData
 * replaces the permission set, and Delete removes the role together with its permissions and
 * memberships.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DorveLio.Module;

namespace DorveLio.BLL._101CRM
{
    public class BLL_CRM_Role
    {
        /// <summary>
        /// This class has its own helper, and therefore its own connection, separate from other
        /// classes.
        /// </summary>
        SqlServerHelper dbo = new SqlServerHelper();
        /// <summary>
        /// 进入页面获得所有角色
        /// </summary>
        public DataSet GetData()
        {
            string sql = @"select * from crm_Role";
            return this.dbo.GetDataSet(sql, null, CommandType.Text);
        }
        /// <summary>
        /// 获取选中的权限列表
        /// </summary>
        public DataSet GetRightData(int FID)
        {
            // Here FID is the role id in crm_RolePower. The left join keeps permission rows that
            // have no matching t_Tree entry, and FName is null for those rows.
            string sql = @" select tt.*,t1.FName from crm_RolePower tt
            left join t_Tree t1 on tt.FBillID=t1.FBillID where tt.FID=@FID";
            return this.dbo.GetDataSet(sql, new SqlParameter[] { new SqlParameter("@FID", FID) }, CommandType.Text);
        }

        public DataSet GetOneCrmRole(int FID)
        {
            string sql = "select * from crm_Role where FID=@FID";
            return this.dbo.GetDataSet(sql, new SqlParameter[] { new SqlParameter("@FID", FID) }, CommandType.Text);
        }

        /// <summary>
        /// 保存角色---附带复制用户权限
        /// </summary>
        public object Save(int FID, int FCopyID,int Kuai,string FName, string FDescription)
        {
            // FID 0 means create, and any other value means update. The result is ActionSaveData's
            // object: the role id as an int, or the error text.
            Dictionary<object[], SqlParameter[]> EntryData = new Dictionary<object[], SqlParameter[]>();
            string cmdText = "";
            string E1 = "";
            SqlParameter[] E1Para = null;
            if (FID == 0)
            {
                //FCopyID为0说明是空白建立,否则是从已存在权限复制
                if (FCopyID > 0)
                {
                    // SELECT SCOPE_IDENTITY() returns the new role id, which ActionSaveData places
                    // into the {0} slot of E1.
                    cmdText = @"insert into crm_Role(FName,FDescription)values(@FName,@FDescription) SELECT SCOPE_IDENTITY()";
                    // Copies every permission row of the source role under the new id. For a new
                    // id of 15 copied from role 4, each crm_RolePower row with FID 4 is duplicated
                    // with FID 15. If role 4 has no rows, nothing is copied, but the save still
                    // succeeds.
                    E1 = @"insert crm_RolePower(FID,FBillID,FQuery,FEdit,FDelete,FTransfer)
                select {0},FBillID,FQuery,FEdit,FDelete,FTransfer from crm_RolePower where FID=@FCopyID";
                    E1Para = new SqlParameter[] { new SqlParameter("@FCopyID", FCopyID) };
                }
                else
                {
                    cmdText = @"insert into crm_Role(FName,FDescription)values(@FName,@FDescription) SELECT SCOPE_IDENTITY()";
                    // A blank role gets three permission rows, for bills 53, 54 and 56, with all
                    // four flags set to Kuai.
                    E1 = @"insert crm_RolePower(FID,FBillID,FQuery,FEdit,FDelete,FTransfer)
                select {0},53,@Kuai,@Kuai,@Kuai,@Kuai union select {0},54,@Kuai,@Kuai,@Kuai,@Kuai union select {0},56,@Kuai,@Kuai,@Kuai,@Kuai";
                    E1Para = new SqlParameter[] { new SqlParameter("@Kuai", Kuai) };
                }
            }
            else
            {
                // On update, "select @FID" makes ActionSaveData return the same id. E1 stays
                // empty, so no permission rows change.
                cmdText = "update crm_Role set FName=@FName,FDescription=@FDescription where FID=@FID select @FID";
            }

            SqlParameter[] Para1 = new SqlParameter[]{
                new SqlParameter("@FID",FID),
                new SqlParameter("@FName", FName),
                new SqlParameter("@FDescription", FDescription)
            };

            // A detail statement is added only when one was built, so the update path sends an
            // empty dictionary.
            if (E1 != "")
            {
                EntryData.Add(new object[] { Guid.NewGuid(), E1 }, E1Para);
            }

            return this.dbo.ActionSaveData(cmdText, Para1, EntryData);
        }

        /// <summary>
        /// 保存客户权限分层数据
        /// </summary>
        public string SaveDetailData(int FID, List<crm_RolePower> Entry1)
        {
            Dictionary<object[], SqlParameter[]> EntryData = new Dictionary<object[], SqlParameter[]>();
            string cmd = "delete crm_RolePower where FID=@FID";
            // The delete is added before the inserts, and every statement shares one transaction,
            // so a failed insert also undoes the delete. An empty Entry1 leaves the role with no
            // permission rows.
            EntryData.Add(new object[] { Guid.NewGuid(), cmd }, new SqlParameter[] { new SqlParameter("@FID", FID) });
            foreach (crm_RolePower item in Entry1)
            {
                cmd = "insert crm_RolePower(FID,FBillID,FQuery,FEdit,FDelete,FTransfer)values(@FID,@FBillID,@FQuery,@FEdit,@FDelete,@FTransfer)";
                EntryData.Add(new object[] { Guid.NewGuid(), cmd }, new SqlParameter[] {
                    new SqlParameter("@FID", FID),
                    new SqlParameter("@FBillID", item.FBillID),
                    new SqlParameter("@FQuery", item.FQuery),
                    new SqlParameter("@FEdit", item.FEdit),
                    new SqlParameter("@FDelete", item.FDelete),
                    new SqlParameter("@FTransfer", item.FTransfer)
                });
            }

            return dbo.ExecuteSqlTranParas(EntryData);
        }

        public string Delete(int FID)
        {
            Dictionary<object[], SqlParameter[]> EntryData = new Dictionary<object[], SqlParameter[]>();
            // All three deletes run in one transaction. Deleting a role id that does not exist
            // still returns "OK".
            string cmd = "delete crm_Role where FID=@FID";
            EntryData.Add(new object[] { Guid.NewGuid(), cmd }, new SqlParameter[] { new SqlParameter("@FID", FID) });

            cmd = "delete crm_RolePower where FID=@FID";
            EntryData.Add(new object[] { Guid.NewGuid(), cmd }, new SqlParameter[] { new SqlParameter("@FID", FID) });

            cmd = "delete crm_RoleUser where FRoleID=@FID";
            EntryData.Add(new object[] { Guid.NewGuid(), cmd }, new SqlParameter[] { new SqlParameter("@FID", FID) });

            return dbo.ExecuteSqlTranParas(EntryData);
        }

        //保存角色人员
        public string SaveAddUser(int FRoleID, Dictionary<int, DataRow> list_ID)
        {
            Dictionary<object[], SqlParameter[]> EntryData = new Dictionary<object[],SqlParameter[]>();
            string cmd = "";
            foreach (var item in list_ID)
            {
                cmd = "insert into crm_RoleUser(FRoleID,FUserID)values(@FRoleID,@FUserID)";
                // Only the dictionary keys, the user ids, are used, and the DataRow values are not
                // read. No existence check is made, so a user already in the role is inserted
                // again. An empty dictionary returns "OK".
                EntryData.Add(new object[] { Guid.NewGuid(), cmd}, new SqlParameter[] { new SqlParameter("@FRoleID", FRoleID), new SqlParameter("@FUserID", item.Key) });
            }
            return dbo.ExecuteSqlTranParas(EntryData);
        }

        //删除人员
        public string DeleteRoleUser(int FRoleID, Dictionary<int, string> FUserID)
        {
            Dictionary<object[], SqlParameter[]> EntryData = new Dictionary<object[], SqlParameter[]>();
            string cmd = "";

            foreach (var item in FUserID)
            {
                cmd = "delete crm_RoleUser where FRoleID=@FRoleID and FUserID=@FUserID";
                // Keys are the user ids to remove from this role, and the string values are not
                // read.
                EntryData.Add(new object[] { Guid.NewGuid(), cmd }, new SqlParameter[] { new SqlParameter("@FRoleID", FRoleID), new SqlParameter("@FUserID", item.Key) });
            }
            return dbo.ExecuteSqlTranParas(EntryData);
        }

        /// <summary>
        /// 获取角色下的人员
        /// </summary>
        public DataSet GetUserListData(int FRoleID)
        {
            // The employee name is aliased as FEmpName so that it does not collide with the FName
            // column that t1.* brings from t_User.
            string sql = @"select tt.FRoleID,t2.FName as FEmpName,t1.* from crm_RoleUser tt
            left join t_User t1 on tt.FUserID=t1.FID
            left join t_Emp t2 on t1.FEmpID=t2.FID where tt.FRoleID=@FRoleID";
            return this.dbo.GetDataSet(sql, new SqlParameter[] { new SqlParameter("@FRoleID", FRoleID) }, CommandType.Text);
        }

        
    }
}
