/*
 * Reads and writes CRM data through one SqlServerHelper: batch saves of brand-usage and
 * big-customer rank rows, sea-pool trees filtered by a user's manage and member rights, a sea's
 * member users, a sales-ranking stored procedure, auto-email tasks and their logs, and email
 * organisation trees. Sea methods first call SetBillTableName, which sets the SeaTable,
 * ManageTable, LeaguerTable and Table names their SQL text is built from, so that call must come
 * before the SQL is assembled. The save methods queue a delete and an optional multi-row insert in
 * a dictionary, hand both to ExecuteSqlTranParas and return its message, where "OK" means success.
 * Tree queries return id, title and parentid columns, and most sea trees add IsManagePower and
 * IsLeaguerPower flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DorveLio.Common;
using DorveLio.Help;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DorveLio.Module;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// Each instance creates its own helper, and every method in this part runs its SQL through
        /// it.
        /// </summary>
        private readonly SqlServerHelper sqlHelper = new SqlServerHelper();

        /// <summary>
        /// 保存品牌使用情况信息(供应商分析  、机型使用情况)
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <param name="JsonData"></param>
        /// <param name="InserLog"></param>
        /// <returns></returns>
        public string SaveHMIAnalysis( int FUserID, string FID, string JsonData, bool InserLog = true)
        {
            // Each key pairs a fresh Guid with the SQL text, so the delete and the insert are
            // separate entries. The delete is queued even when no JSON row qualifies, which then
            // leaves this FID with no rows at all.
            Dictionary<Object[], SqlParameter[]> m_Info = new Dictionary<object[], SqlParameter[]>();
            //根据FID删除crm_HMIAnalysis表里的数据
            m_Info.Add(new Object[] { Guid.NewGuid(), "delete from crm_HMIAnalysis where FID=@FID" },
                                new SqlParameter[] {
                                      new SqlParameter("@FID",FID)
            });

            // addsql collects one "select" per kept row, joined by "union all", so a single insert
            // statement writes every row; parms gathers the matching parameters.
            string addsql = "";
            List<SqlParameter> parms = new List<SqlParameter>();
           
            // The cast throws if the top level of the JSON is not an array.
            JArray jarry = (JArray)JsonConvert.DeserializeObject(JsonData);
            for (int i = 0; i < jarry.Count; i++)
            {
                // Rows with a missing or empty FBrand or FModel are skipped. Parameter names carry
                // the array index i, not a count of kept rows, so keeping rows 0 and 2 gives
                // @FBrand0 and @FBrand2; names never collide and the gap does no harm.
                if (jarry[i]["FBrand"] != null && jarry[i]["FBrand"].ToString() != "" && jarry[i]["FModel"] != null && jarry[i]["FModel"].ToString() != "")
                {
                    //拼接dataJson数据
                    if (addsql == "")
                    {
                        // The first kept row starts the text without "union all". getdate() fills
                        // FDate on the database server, and @FID is the same for every row.
                        addsql = "select @FID,@FGUID" + i.ToString() + ",@FBrand" + i.ToString() + ",@FModel" + i.ToString() + ",@FPrice" + i.ToString()  + ",@FConsumption" + i.ToString() + ",@FProportion" + i.ToString() + ",@FSupplier" + i.ToString() + ",@FEquipment" + i.ToString() + ",@FFactor" + i.ToString() + ",getdate() " + Environment.NewLine;
                    }
                    else
                    {
                        addsql += "union all select @FID,@FGUID" + i.ToString()+",@FBrand" + i.ToString() + ",@FModel" + i.ToString() + ",@FPrice" + i.ToString() + ",@FConsumption" + i.ToString() + ",@FProportion" + i.ToString() + ",@FSupplier" + i.ToString() + ",@FEquipment" + i.ToString() + ",@FFactor" + i.ToString() + ",getdate() " + Environment.NewLine;
                    }
                    
					// SqlNull converts each JSON token into the parameter value; the FProportion2
					// rule in the next method shows it can yield DBNull.Value.
					parms.Add(new SqlParameter("@FGUID" + i.ToString(), SqlNull(jarry[i]["FGUID"])));
                    parms.Add(new SqlParameter("@FBrand" + i.ToString(), SqlNull(jarry[i]["FBrand"])));
                    parms.Add(new SqlParameter("@FModel" + i.ToString(), SqlNull(jarry[i]["FModel"])));
                    parms.Add(new SqlParameter("@FPrice" + i.ToString(), SqlNull(jarry[i]["FPrice"])));               //单价
                    parms.Add(new SqlParameter("@FConsumption" + i.ToString(), SqlNull(jarry[i]["FConsumption"])));
                    parms.Add(new SqlParameter("@FProportion" + i.ToString(), SqlNull(jarry[i]["FProportion"])));
                    parms.Add(new SqlParameter("@FSupplier" + i.ToString(), SqlNull(jarry[i]["FSupplier"])));
                    parms.Add(new SqlParameter("@FEquipment" + i.ToString(), SqlNull(jarry[i]["FEquipment"])));
                    parms.Add(new SqlParameter("@FFactor" + i.ToString(), SqlNull(jarry[i]["FFactor"])));
                }               
            }

            // The insert is queued only when at least one row was kept. @FID is added once here
            // and shared by every select line.
            if (addsql != "")
            {
                parms.Add(new SqlParameter("@FID", FID));
                string sql = @"insert into crm_HMIAnalysis(FID,FGUID,FBrand,FModel,FPrice,FConsumption,FProportion,FSupplier,FEquipment,FFactor,FDate) " + addsql;

                m_Info.Add(new Object[] { Guid.NewGuid(), sql }, parms.ToArray());
            }

            string ErrerMessage = sqlHelper.ExecuteSqlTranParas(m_Info);
            // The operation log is written only when the batch returned "OK" and InserLog is true,
            // and it is filed under the customer bill type with this FID.
            if (ErrerMessage == "OK" && InserLog)
            {
                OperationLog((int)EnumBillKey.CRM_Customer, FID, FUserID, "编辑HMI使用情况分析");
            }

            return ErrerMessage;
        }

        /// <summary>
        /// 保存大客户数据
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FBigCustomerID"></param>
        /// <param name="JsonData"></param>
        /// <param name="InserLog"></param>
        /// <returns></returns>
        public string SaveHMIdata_rank(int FUserID, string FBigCustomerID, string JsonData, bool InserLog = true)
        {
            // Follows the same delete-then-insert pattern as SaveHMIAnalysis, keyed by
            // FBigCustomerID, but writes no operation log and returns the helper's message
            // directly.
            Dictionary<Object[], SqlParameter[]> m_Info = new Dictionary<object[], SqlParameter[]>();
            //根据FBigCustomerID删除crm_BigCustomerBasic_Rank表里的数据
            m_Info.Add(new Object[] { Guid.NewGuid(), "delete from crm_BigCustomerBasic_Rank where FBigCustomerID=@FBigCustomerID" },
                                new SqlParameter[] {
                                      new SqlParameter("@FBigCustomerID",FBigCustomerID)
            });

            string addsql = "";
            List<SqlParameter> parms = new List<SqlParameter>();

            JArray jarry = (JArray)JsonConvert.DeserializeObject(JsonData);
            for (int i = 0; i < jarry.Count; i++)
            {
                // Convert.ToString turns a missing token into "", so FBrand, FValue and FSupplie
                // must be present and non-empty, while FBigCustomerID and FProportion only need to
                // exist.
                if (jarry[i]["FBigCustomerID"] != null  && Convert.ToString(jarry[i]["FBrand"]) != ""  && jarry[i]["FProportion"] != null  &&  Convert.ToString(jarry[i]["FValue"]) !="" &&Convert.ToString(jarry[i]["FSupplie"]) !="")
                {
                    //拼接dataJson数据
                    if (addsql == "")
                    {
                        // Unlike SaveHMIAnalysis, every column, including the customer ID, is a
                        // per-row parameter, and no date column is filled.
                        addsql = "select   @FBigCustomerID" + i.ToString() + ",@FBrand" + i.ToString() + ",@FProportion" + i.ToString() + ",@FProportion2" + i.ToString() + ",@FValue" + i.ToString() + ",@FSupplie" + i.ToString() + " ,@updateuser" + i.ToString()+ " " + Environment.NewLine;
                    }
                    else
                    {
                        addsql += "union all  select @FBigCustomerID" + i.ToString() + ",@FBrand" + i.ToString() + ",@FProportion" + i.ToString() + ",@FProportion2" + i.ToString() + ",@FValue" + i.ToString() + ",@FSupplie" + i.ToString() + " ,@updateuser" + i.ToString()+ " " +Environment.NewLine;
                    }
                 
                    parms.Add(new SqlParameter("@FBigCustomerID" + i.ToString(), SqlNull(jarry[i]["FBigCustomerID"])));
                    parms.Add(new SqlParameter("@FBrand" + i.ToString(), SqlNull(jarry[i]["FBrand"])));
                    // FProportion2 falls back to FProportion when its own value maps to
                    // DBNull.Value; for example, FProportion 30 with no FProportion2 stores 30 in
                    // both columns.
                    parms.Add(new SqlParameter("@FProportion" + i.ToString(), SqlNull(jarry[i]["FProportion"])));
                    //占比2为空时使用FProportion
                    parms.Add(new SqlParameter("@FProportion2" + i.ToString(), SqlNull(jarry[i]["FProportion2"])== DBNull.Value ? SqlNull(jarry[i]["FProportion"]) : SqlNull(jarry[i]["FProportion2"])));
                    parms.Add(new SqlParameter("@FValue" + i.ToString(), SqlNull(jarry[i]["FValue"])));
                    parms.Add(new SqlParameter("@FSupplie" + i.ToString(), SqlNull(jarry[i]["FSupplie"])));
                    // Every inserted row records the calling FUserID as updateuser.
                    parms.Add(new SqlParameter("@updateuser" + i.ToString(), FUserID));
					
                }
            }

            if (addsql != "")
            {
           
                string sql = @"insert into crm_BigCustomerBasic_Rank(FBigCustomerID,FBrand,FProportion,FProportion2,FValue,FSupplie,updateuser) " + addsql;

                m_Info.Add(new Object[] { Guid.NewGuid(), sql }, parms.ToArray());
            }

            return sqlHelper.ExecuteSqlTranParas(m_Info);
        }


     

        /// <summary>
        /// 获取客户地区过滤信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetCustAreaFilter()
        {
            // Returns the flat list ordered by FID, then FParentID, with id, name and parentid
            // aliases for building the area tree.
            string sql = "select FID [id],FName [name],FParentID [parentid] from crm_CustAreaFilter  order by FID,FParentID";

            return sqlHelper.GetDataSet(sql);
        }

        /// <summary>
        /// 按用户的成员和管理权获得公海树形结构数据
        /// </summary>
        /// <param name="FBillID">单据ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="QueryType">查询权限类型</param>
        /// <param name="IsShowManageSuperior">是否显示管理员的上级数据</param>
        /// <param name="IsGetAlonePowerSea">是否获得单独具有权限的公海数据</param>
        /// <returns></returns>
        public DataSet GetSeaTreeData(int FBillID, int FUserID, string QueryType, bool IsShowManageSuperior,bool IsGetAlonePowerSea)
        {
            // An admin user, or any caller passing QueryType "Admin", gets every sea with both
            // flags set to 1 and skips all rights filtering.
            bool IsAdmin = IsAdminRole(FUserID);
            // Sets the table names that the SQL below reads, so it must run before any string is
            // built.
            SetBillTableName(FBillID);

            string sql = "";
            if (IsAdmin || QueryType == "Admin")
            {
                sql = @"
                select FID [id],FName [title],FParentID [parentid],1 IsManagePower,1 IsLeaguerPower from " + SeaTable + @"
                ";
                // The optional second result lists the id and title of every sea.
                if (IsGetAlonePowerSea)
                {
                    sql += "select FID [id],FName [title] from " + SeaTable;
                }
            }
            else
            {
                // For Manage, All and Edit, a recursive CTE walks down from each sea this user
                // manages, giving those seas and all their descendants IsManagePower 1. distinct
                // removes repeats when one managed sea lies under another. The leading semicolon
                // ends any earlier statement, as WITH requires, and select into creates #table
                // here.
                if (QueryType == "Manage" || QueryType == "All" || QueryType == "Edit")
                {
                    sql += @"
                    --管理员的本级及下级
                    ;WITH T
                    AS( 
                        SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + ManageTable + @" where FUserID=" + FUserID.ToString() + @")
                        UNION ALL 
                        SELECT U.FID,U.FParentID,U.FName   
                        FROM " + SeaTable + @" U INNER JOIN T ON U.FParentID=T.FID
                    )
                    select distinct *,1 IsManagePower,0 IsLeaguerPower into #table from T
                    ";
                }

                // Ancestors of managed seas are added with both flags 0, so the tree reaches its
                // roots without making them selectable. The managed seas themselves are excluded
                // so they do not appear twice.
                if (IsShowManageSuperior && (QueryType == "Manage" || QueryType == "All" || QueryType == "Edit"))
                {
                    sql += @"
                    --管理员的本级及上级
                    ;WITH T
                    AS( 
                        SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + ManageTable + @" where FUserID= " + FUserID.ToString() + @")
                        UNION ALL 
                        SELECT U.FID,U.FParentID,U.FName   
                        FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
                    )
                    insert into #table
                    select distinct *,0 IsManagePower,0 IsLeaguerPower from T where FID not in(select FID from " + ManageTable + @" where FUserID= " + FUserID.ToString() + @")
                    ";
                }

                // Member seas and their ancestors are found by walking up through FParentID.
                if (QueryType == "Leaguer" || QueryType == "All" || QueryType == "Edit")
                {
                    sql += @"
                    --成员的本级及上级
                    ;WITH T
                    AS( 
                        SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + LeaguerTable + @" where FUserID= " + FUserID.ToString() + @")
                        UNION ALL 
                        SELECT U.FID,U.FParentID,U.FName   
                        FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
                    )
                    ";
                    // For Leaguer alone the manage branch did not run, so #table is created from
                    // the member rows.
                    if (QueryType == "Leaguer")
                    {
                        sql += @"
                        select distinct *,0 IsManagePower,1 IsLeaguerPower into #table from T
                        ";
                    }
                    else if (QueryType == "Edit")
                    {
                        // Edit marks #table rows that are also member seas with IsLeaguerPower 1,
                        // sets IsManagePower 1 on seas the user is directly a member of (not their
                        // ancestors), then appends member rows missing from #table. Because the
                        // flag is set in #leatable before the append, only the appended rows carry
                        // it.
                        sql += @"
                        select distinct *,0 IsManagePower,1 IsLeaguerPower into #leatable from T

                        update t1 set t1.IsLeaguerPower=isnull(t2.IsLeaguerPower,0)
                        from #table t1
                        left join #leatable t2 on t1.FID=t2.FID

                        --设置成员本级为可选项
                        update t1 set t1.IsManagePower=1
                        from #leatable t1
						left join " + LeaguerTable + @" t3 on t3.FID=t1.FID and t3.FUserID=" + FUserID.ToString() + @"
                        where ISNULL(t3.FID,0)<>0

                        insert into #table
                        select t1.*from #leatable t1
                        left join #table t2 on t1.FID=t2.FID
                        where isnull(t2.FID, 0) = 0
                        ";
                    }
                    else
                    {
                        // All merges member rows in the same way as Edit, but member seas do not
                        // become selectable.
                        sql += @"
                        select distinct *,0 IsManagePower,1 IsLeaguerPower into #leatable from T

                        update t1 set t1.IsLeaguerPower=isnull(t2.IsLeaguerPower,0)
                        from #table t1
                        left join #leatable t2 on t1.FID=t2.FID
                        
                        insert into #table
                        select t1.* from #leatable t1
                        left join #table t2 on t1.FID=t2.FID
                        where isnull(t2.FID,0)=0
                        ";
                    }
                }

                // Example for All with IsShowManageSuperior: user manages sea 5 (parent 2, child
                // 7) and is a member of sea 9 (parent 2). #table gets 5 and 7 as (1,0) and 2 as
                // (0,0); #leatable gets 9 and 2 as (0,1); the update turns 2 into (0,1), and 9 is
                // appended as (0,1).
                sql += @"
                select distinct FID [id],FName [title],FParentID [parentid],IsManagePower,IsLeaguerPower from #table
                ";

                // The optional second result lists the default nodes, which are those with
                // IsManagePower 1.
                if (IsGetAlonePowerSea)
                {
                    sql += @"
                    --获得默认项
                    select distinct FID [id],FName [title],FParentID [parentid],IsManagePower,IsLeaguerPower from #table where IsManagePower=1
                    ";
                }

                sql += @"
                drop table #table
                ";

                if (QueryType == "All")
                {
                    sql += " drop table #leatable";
                }
            }

            return sqlHelper.GetDataSet(sql);
        }
        /// <summary>
        /// 按用户的成员和管理权获得公海树形结构数据(分配用)
        /// </summary>
        /// <param name="FBillID">单据ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="ObjectIDs">要分配的客户ID拼接字符串</param>
        /// <returns>第一个数据集为所有树结构数据,第二个数据集为默认选中的树结构数据</returns>
        public DataSet GetSeaTreeData_Transfer(int FBillID, int FUserID, string ObjectIDs)
        {
            // Builds the sea tree for transferring records. Non-admins always get the combined
            // tree that GetSeaTreeData builds for Edit with superiors shown, in one fixed batch.
            bool IsAdmin = IsAdminRole(FUserID);
            SetBillTableName(FBillID);

            List<SqlParameter> parms = new List<SqlParameter>();
            // Each ID becomes a numbered parameter, and idList is the comma list of their names
            // placed inside in(...).
            string idList = AddIdParameters(ObjectIDs, parms);

            string sql = "";
            if (IsAdmin)
            {
                // Admins get every sea, and every sea is listed as a default in the second result.
                sql = @"
                select FID [id],FName [title],FParentID [parentid],1 IsManagePower,1 IsLeaguerPower from " + SeaTable + @"
                ";
                sql += "select FID [id],FName [title] from " + SeaTable;
            }
            else
            {
                sql += @"
                --管理员的本级及下级
                ;WITH T
                AS( 
                    SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + ManageTable + @" where FUserID=" + FUserID.ToString() + @")
                    UNION ALL 
                    SELECT U.FID,U.FParentID,U.FName   
                    FROM " + SeaTable + @" U INNER JOIN T ON U.FParentID=T.FID
                )
                select distinct *,1 IsManagePower,0 IsLeaguerPower into #table from T

                --管理员的本级及上级
                ;WITH T
                AS( 
                    SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + ManageTable + @" where FUserID= " + FUserID.ToString() + @")
                    UNION ALL 
                    SELECT U.FID,U.FParentID,U.FName   
                    FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
                )
                insert into #table
                select distinct *,0 IsManagePower,0 IsLeaguerPower from T where FID not in(select FID from " + ManageTable + @" where FUserID= " + FUserID.ToString() + @")

                --成员的本级及上级
                ;WITH T
                AS( 
                    SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + LeaguerTable + @" where FUserID= " + FUserID.ToString() + @")
                    UNION ALL 
                    SELECT U.FID,U.FParentID,U.FName   
                    FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
                )

                select distinct *,0 IsManagePower,1 IsLeaguerPower into #leatable from T

                update t1 set t1.IsLeaguerPower=isnull(t2.IsLeaguerPower,0)
                from #table t1
                left join #leatable t2 on t1.FID=t2.FID

                --设置成员本级为可选项
                update t1 set t1.IsManagePower=1
                from #leatable t1
				left join " + LeaguerTable + @" t3 on t3.FID=t1.FID and t3.FUserID=" + FUserID.ToString() + @"
                where ISNULL(t3.FID,0)<>0

                insert into #table
                select t1.*from #leatable t1
                left join #table t2 on t1.FID=t2.FID
                where isnull(t2.FID, 0) = 0
                ";

                // SqlClient does not let one SqlParameter object sit in two parameter collections
                // at once, so the scalar query gets its own set built from the same IDs.
                List<SqlParameter> scalarParms = new List<SqlParameter>();
                string scalarIdList = AddIdParameters(ObjectIDs, scalarParms);
                // Reads FTransferRule of the seas the given records point to through FToSeaID.
                // When it is 0, every node loses IsManagePower, and only those target seas become
                // selectable and default.
                if (sqlHelper.ExecuteScalar("select distinct t2.FTransferRule from " + Table + " t1 left join " + SeaTable + " t2 on t1.FToSeaID=t2.FID where t1.FID in(" + scalarIdList + ")", scalarParms.ToArray()) == 0)
                {
                    sql += @"
                    update #table set IsManagePower=0

                    update t1 set t1.IsManagePower=1
                    from #table t1
                    left join " + Table + @" t2 on t1.FID=t2.FToSeaID
                    where t2.FID in(" + idList + @")
                    ";
                }

                // The first result is the whole tree and the second is the nodes with
                // IsManagePower 1. Both temp tables are dropped because this batch always creates
                // both.
                sql += @"
                --查询所有数据
                select distinct FID [id],FName [title],FParentID [parentid],IsManagePower,IsLeaguerPower from #table
                --获得默认项
                select distinct FID [id],FName [title],FParentID [parentid],IsManagePower,IsLeaguerPower from #table where IsManagePower=1
                drop table #table
                drop table #leatable
                ";
            }
            return sqlHelper.GetDataSet(sql, parms.ToArray());
        }

        /// <summary>
        /// 按用户的成员和管理权获得公海树形结构数据(领取用)
        /// </summary>
        /// <param name="FBillID">单据ID</param>
        /// <param name="FUserID">用户ID</param>
        /// <param name="ObjectIDs">要分配的客户ID拼接字符串</param>
        /// <returns>第一个数据集为所有树结构数据,第二个数据集为默认选中的树结构数据</returns>
        public DataSet GetSeaTreeData_Receive(int FBillID, int FUserID, string ObjectIDs)
        {
            // Builds the tree for taking records. Admins see every sea, with the records' current
            // seas as defaults. Other users see only the records' seas and their descendants in
            // which they are direct members.
            bool IsAdmin = IsAdminRole(FUserID);
            SetBillTableName(FBillID);

            List<SqlParameter> parms = new List<SqlParameter>();
            string idList = AddIdParameters(ObjectIDs, parms);

            string sql = "";
            if (IsAdmin)
            {
                sql = @"
                select FID [id],FName [title],FParentID [parentid],1 IsManagePower,1 IsLeaguerPower from " + SeaTable + @"
                ";
                sql += "select distinct t1.FToSeaID [id],t2.FName [title] from " + Table + @" t1
                left join " + SeaTable + @" t2 on t1.FToSeaID=t2.FID
                where t1.FID in(" + idList + ")";
            }
            else
            {
                // #table holds the records' current seas and all their descendants, and #leatable
                // holds only the seas the user is directly a member of. Their intersection goes
                // into #table2, and any node whose parent is not in #table2 gets parentid 0, so it
                // shows as a root.
                sql +=  @"
                --客户的本级及下级
                ;WITH T
                AS( 
                    SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FToSeaID from "+Table+" where FID in("+idList+@"))
                    UNION ALL 
                    SELECT U.FID,U.FParentID,U.FName   
                    FROM " + SeaTable + @" U INNER JOIN T ON U.FParentID=T.FID
                )
                select distinct *,1 IsManagePower,0 IsLeaguerPower into #table from T
                /*
                --成员的本级及上级
                ;WITH T
                AS( 
                    SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + LeaguerTable + @" where FUserID= " + FUserID.ToString() + @")
                    UNION ALL 
                    SELECT U.FID,U.FParentID,U.FName   
                    FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
                )

                select distinct *,1 IsManagePower,1 IsLeaguerPower into #leatable from T
                */
                --成员所在公海
                select distinct FID,FParentID,FName,1 IsManagePower,1 IsLeaguerPower into #leatable from " + SeaTable + " where FID in(select FID from " + LeaguerTable + @" where FUserID= " + FUserID.ToString() + @")
                "
                + @"
                --查询交集
                select distinct t1.FID [id],t1.FName [title],t1.FParentID [parentid],t1.IsManagePower,t1.IsLeaguerPower into #table2 
                from #table t1
                left join #leatable t2 on t1.FID=t2.FID
                where isnull(t2.FID,0)<>0
				--修改最顶级的节点ParentID为0
				update #table2 set parentid=0 where id in(select id from #table2 where parentid not in(select id from #table2))
				--获取数据
				select * from #table2
                --获得默认项
                select distinct FToSeaID [id],t2.FName [title] from " + Table + @" t1
                left join " + SeaTable + @" t2 on t1.FToSeaID = t2.FID
                left join #table2 t3 on t2.FID = t3.id
                where t1.FID in(" + idList + @") and isnull(t3.id,0)<>0 
                drop table #table
                drop table #table2
                drop table #leatable
                ";
            }
            // Example: records sit in sea 3, whose child is 4, and the user is a member of 4 and
            // 8. #table is {3,4}, #leatable {4,8} and #table2 {4}; because 3 is absent, node 4
            // gets parentid 0. The default set is empty since sea 3 is not in #table2.
            return sqlHelper.GetDataSet(sql, parms.ToArray());
        }

        private static string AddIdParameters(string ids, List<SqlParameter> parms)
        {
            List<string> names = new List<string>();
            foreach (string id in (ids ?? "").Split(','))
            {
                string value = id.Trim();
                if (value == "")
                    continue;
                string name = "@ObjectID" + names.Count.ToString();
                parms.Add(new SqlParameter(name, value));
                names.Add(name);
            }
            return names.Count > 0 ? string.Join(",", names.ToArray()) : "null";
        }

        /// <summary>
        /// 按公海和用户组获得用户数据
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FSeaID"></param>
        /// <returns></returns>
        public DataSet GetUserGroupTreeData_Sea(int FBillID, string FSeaID)
        {
            SetBillTableName(FBillID);
            // The first result is the sea node itself. The second lists the sea's member users,
            // with a default portrait path when crm_User gives none, and FGroupID as a comma list
            // built with for xml path, where stuff strips the leading comma.
            string sql = @"
            select FID id,FName title,FParentID parentid from " + SeaTable + @" where FID=@FSeaID

            select t1.FID,t1.FName,isnull(t2.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrl,t1.FMobilePhone,
            stuff((select ','+CONVERT(varchar(10),FID) from crm_OrgStructureEntry tos where tos.FUserID=t1.FID for xml path('')),1,1,'') FGroupID 
            from t_User t1 
            left join crm_User t2 on t1.FID=t2.FID
            inner join " + LeaguerTable + @" t3 on t3.FUserID=t1.FID
            where t3.FID=@FSeaID
            order by t1.FName
            ";
            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("FSeaID",FSeaID);
            return sqlHelper.GetDataSet(sql, param);
        }

        /// <summary>
        /// 获取销售排行榜数据
        /// </summary>
        /// <param name="FUseOrgID"></param>
        /// <param name="FEmailOrgID"></param>
        /// <param name="FDate"></param>
        /// <param name="FUserID"></param>
        /// <returns></returns>
        public DataSet CompanySalesRanking(string FUseOrgID, string FEmailOrgID, string FDate, int FUserID,string DateFiled="FDate")
        {
            // A null FEmailOrgID becomes "" and any other value is trimmed before it is sent.
            FEmailOrgID = FEmailOrgID==null?"":FEmailOrgID.Trim();
            // FDate is expected as year and month ("yyyy-MM"); appending "-01" makes it the first
            // day of that month. DateFiled tells the stored procedure which date column to filter
            // on.
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@FUserID",FUserID),          //当前用户ID
                new SqlParameter("@FEmailOrgID",FEmailOrgID),    //邮箱负责组织ID
                new SqlParameter("@Date",  FDate+"-01" ),        //查询月份加上日期
                new SqlParameter("@DateFiled",  DateFiled ),     //查询时间字段
            };

            return sqlHelper.GetDataSet("SP_CompanySalesRanking", param, CommandType.StoredProcedure);
        }

        /// <summary>
        /// 公海已存在同名判断
        /// </summary>
        /// <param name="FName">名称</param>
        /// <param name="FBillID">单据ID（用于判断是否公海）</param>
        /// <returns></returns>
        public string SeaDuplicateNameJudge(string FName, int FBillID)
        {
            SetBillTableName(FBillID);

            // The count matches the exact name in the sea table chosen by FBillID.
            string sql = @"
            select count(1) from " + SeaTable + @" where FName=@FName
            ";
            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@FName", FName);
            if (sqlHelper.ExecuteScalar(sql, param) > 0)
            {
                // The message says 公海 only for the customer-sea bill type and 线索 for any other
                // type; a unique name returns "OK", the same success value the save methods use.
                return "已存在同名" + (FBillID == (int)EnumBillKey.CRM_CustomerSea ? "公海" : "线索") + "池！";
            }

            return "OK";
        }

        /// <summary>
        /// 获得自动邮件任务
        /// </summary>
        /// <returns></returns>
        public DataSet GetAutoEmailData()
        {
            // The left join gives one row per recipient, and a started task with no recipients
            // still appears once, with null FUserID and FUserEmail. Send records are ordered
            // newest first within each FEmailID, so the first row per task is its latest send.
            string sql = @"
            select t1.*,t2.FUserID,t2.FUserEmail from t_SetSendEmail t1
            left join t_SetSendEmailUser t2 on t1.FID=t2.FID
            where t1.FIsStart=1
            order by FID

            select * from t_SendEmailRecord
            order by FEmailID asc,FDate desc
            ";
            return sqlHelper.GetDataSet(sql);
        }

        /// <summary>
        /// 记录自动发送情况
        /// </summary>
        /// <param name="FEmailID"></param>
        public void AutoEmail_Record(int FEmailID, DateTime FDate, string FEmailTitle)
        {
            // Adds one record per send, with the date and title supplied by the caller.
            string sql = @"
            insert into t_SendEmailRecord(FEmailID,FDate,FEmailTitle)
            values(@FEmailID,@FDate,@FEmailTitle)
            ";
            SqlParameter[] param = new SqlParameter[3];
            param[0] = new SqlParameter("@FEmailID", FEmailID);
            param[1] = new SqlParameter("@FDate", FDate);
            param[2] = new SqlParameter("@FEmailTitle", FEmailTitle);
            sqlHelper.ExecuteQuery(sql, param);
        }

        /// <summary>
        /// 记录发送失败情况
        /// </summary>
        /// <param name="FSendEmailID"></param>
        /// <param name="FUserID"></param>
        /// <param name="FMsg"></param>
        /// <param name="FUserEmail"></param>
        /// <param name="FTitle"></param>
        public void AutoEmail_Fail(int FSendEmailID, int FUserID, string FMsg, string FUserEmail, string FTitle)
        {
            string sql = @"
            insert into t_SendEmailLog(FSendEmailID,FUserEmail,FTitle,FUserID,FDate,FMsg)
            values(@FSendEmailID,@FUserEmail,@FTitle,@FUserID,@FDate,@FMsg)
            ";
            // FDate here is the application server's local time when the failure is logged, not a
            // value from the caller.
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@FSendEmailID", FSendEmailID),
                new SqlParameter("@FUserEmail", FUserEmail),
                new SqlParameter("@FTitle",FTitle),
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FDate",DateTime.Now),
                new SqlParameter("@FMsg",FMsg),
            };
            sqlHelper.ExecuteQuery(sql, param);
        }

        /// <summary>
        /// 获取邮件设定树
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FReportBillID"></param>
        /// <returns></returns>
        public DataSet GetUserEmailOrgDate(int FUserID, int FReportBillID)
        {
            // For non-admins, the walk starts at the nodes where the user is an admin entry for
            // this report bill and goes down, with L as depth. If the user is set on node A and
            // also on its child B, B appears at L 1 and L 2; max(L) keeps 2, so only A has L 1 and
            // becomes a root with parentid 0.
            string sql = @"
	        --权限获取
	        ;WITH T
	        AS(
		        SELECT t1.FID,t1.FParentID,t1.FName,1 L from t_EmailOrgStructure t1 left join t_EmailOrgStructureEntry t2 on t1.FID=t2.FID where t2.FUserID=@FUserID and t1.FReportBillID=@FReportBillID  and t2.FIsAdmin=1 
		        UNION ALL 
		        SELECT U.FID,U.FParentID,U.FName,L+1 L
		        FROM t_EmailOrgStructure U INNER JOIN T ON U.FParentID=T.FID
	        )
			--防止上下级同时设置某人造成下方设定顶级节点时数据混乱
	        select FID id,FParentID parentid,FName title,max(L) L into #orgdept from T group by FID,FParentID,FName
			--查询数据并设定顶级节点
	        select id,case L when 1 then 0 else parentid end parentid,title from #orgdept
			drop table #orgdept

	        --select FID id,case L when 1 then 0 else FParentID end parentid,FName title from T
	        --select distinct FID id,FParentID parentid,FName title from T 
            ";

            // Admins get the whole structure for the report bill with parent IDs unchanged.
            if (IsAdminRole(FUserID))
            {
                sql = @"select t1.FID id,t1.FParentID parentid,t1.FName title from t_EmailOrgStructure t1 where t1.FReportBillID=@FReportBillID";
            }

            SqlParameter[] param = new SqlParameter[2];
            param[0] = new SqlParameter("@FUserID",FUserID);
            param[1] = new SqlParameter("@FReportBillID", FReportBillID);
            return sqlHelper.GetDataSet(sql, param);
        }

        /// <summary>
        /// 记录搜索
        /// </summary>
        /// <param name="FKeyWord">客户名称</param>
        /// <param name="Page">页码</param>
        /// <param name="Limit2">每页条数</param>
        /// <returns></returns>
        public DataSet RecordQuery(string FKeyWord, int Page, int Limit2)
        {

            // cPage makes the paging zero-based: Page 2 with Limit2 10 keeps num above 10 and
            // takes the top 10, which are rows 11 to 20.
            int cPage = Page - 1;
            // An empty keyword returns null rather than an empty DataSet, so callers must check
            // for null.
            if (FKeyWord == "")
                return null;
            // Only status-0 records with no newer status-0 record of the same customer name are
            // kept, then numbered newest first by createtime.
            string sql = "select top " + Limit2 + " cc.* from (select  row_number()over(order by  createtime desc ) num, a.fid,a.FCustomerName,a.distributor,a.FState from crm_Record a where not exists (select b.fid,b.FCustomerName,b.distributor,b.FState from crm_Record b  where a.FCustomerName=b.FCustomerName  and a.createtime<b.createtime and b.status=0 ) and a.status=0 and FCustomerName = @FKeyWord ) cc  where num > " + cPage * Limit2 + " order by num ";
            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@FKeyWord", FKeyWord ?? "");
            return sqlHelper.GetDataSet(sql, param);
        }

        /// <summary>
        /// 获取邮件发送的组织结构
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FReportBillID"></param>
        /// <returns></returns>
        public DataTable GetSendEmailOrgSetting(int FUserID, int FReportBillID)
        {
            // Starts at root nodes, where FParentID is null or 0, for the report bill and numbers
            // the depth with L. Only levels 1 and 3 are returned, so level-2 nodes and anything
            // deeper than 3 are left out; FUserID plays no part.
            string sql = @"
            --select 1 FID,'全国' FName
            --union all select 2 FID,'苏州公司' FName
            --union all select 3 FID,'深圳公司' FName
            --union all select 4 FID,'华东片区' FName
		    ;WITH T
		    AS( 
			    SELECT t1.FID,t1.FParentID,t1.FName,t1.FReportBillID,1 L from t_EmailOrgStructure t1 where isnull(t1.FParentID,0)=0 and t1.FReportBillID=@FReportBillID
			    UNION ALL 
			    SELECT U.FID,U.FParentID,U.FName,U.FReportBillID,L+1 L   
			    FROM t_EmailOrgStructure U INNER JOIN T ON U.FParentID=T.FID
		    )
		    select FID,FName from T where L=1 or L=3
            ";
            SqlParameter[] param = new SqlParameter[1]{
                new SqlParameter("@FReportBillID",FReportBillID)
            };
            return sqlHelper.ExecuteQuery(sql, param);
        }

        /// <summary>
        /// 获取邮件发送的组织结构_华东组织网，带层级
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FReportBillID"></param>
        /// <returns></returns>
        public DataTable GetSendEmailOrgSettingHD(int FUserID, int FReportBillID)
        {
            // Each row's FName is the path from the user's admin node, joined with "|". The cast
            // to nvarchar(max) is there because a recursive CTE needs matching column types in
            // both parts. For each node the query keeps the longest path and the deepest level,
            // then numbers levels 1 to 3 by level and id. Example: admin on node "X" with child
            // "Y" gives "1.X" and "2.X|Y".
            string sql = @"
                ;WITH T
	        AS(
		        SELECT t1.FID,t1.FParentID,cast(t1.FName as nvarchar(max)) FName,1 L from t_EmailOrgStructure t1 left join t_EmailOrgStructureEntry t2 on t1.FID=t2.FID
				where t2.FUserID=@FUserID  and t1.FReportBillID=@FReportBillID   and t2.FIsAdmin=1 
		        UNION ALL 
		        SELECT U.FID,U.FParentID, cast(T.FName+'|'+U.FName as nvarchar(max)) FName,L+1 L
		        FROM t_EmailOrgStructure U INNER JOIN T ON U.FParentID=T.FID
	        )
				--防止上下级同时设置某人造成下方设定顶级节点时数据混乱
	        select  id, parentid
			,(select top 1 bb.FName  from T bb where len(bb.FName)=cc.title and bb.fid=cc.id) title
				, L 	into #orgdept		
			from (select FID id,FParentID parentid,max(len(FName)) title,max(L) L 
			 from T aa group by FID,FParentID)cc	
			--查询数据并设定顶级节点
	        select id FID
			,CAST(ROW_NUMBER()over(order by L,id) as nvarchar(max)) +'.'+title FName from #orgdept 
			where L=1 or L=2 or L=3 order by L,id
			drop table #orgdept
            ";
            SqlParameter[] param = new SqlParameter[2]{
                new SqlParameter("@FUserID",FUserID),
                new SqlParameter("@FReportBillID",FReportBillID)
            };
            return sqlHelper.ExecuteQuery(sql, param);
        }
    }
}
