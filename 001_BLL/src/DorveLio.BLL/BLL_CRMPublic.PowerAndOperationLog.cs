/*
 * Decides whether a user may edit, delete or transfer CRM records, checks a transfer receiver's
 * sea membership and capacity, and writes and reads per-object operation logs, all by building
 * T-SQL text and running it through sqlHelper. Permission checks return the string "OK" or a
 * user-facing message instead of throwing. The private table-name properties are shared instance
 * state: SetBillTableName fills them from a bill ID, and Sea_IsBanAndPower and OperationLog read
 * them, so the right bill must be set before those run. Free-form ID lists pass through SafeIDList
 * before being spliced into IN clauses.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DorveLio.Module;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// Table names set by SetBillTableName and spliced into later SQL; they keep their values
        /// on this instance until the next SetBillTableName call.
        /// </summary>
        private string Table { get; set; }
        private string ViewTable { get; set; }
        private string TeamTable { get; set; }
        private string LeaguerTable { get; set; }
        private string SeaTable { get; set; }
        private string ManageTable { get; set; }

        /// <summary>
        /// 只保留逗号分隔列表中的整数项
        /// </summary>
        private static string SafeIDList(string ids)
        {
            // A null list stays null; an input containing no integers yields an empty string.
            if (ids == null) return null;
            int id;
            // Example: " 3, x,5 ," splits into " 3", " x", "5 " and "", is trimmed, and keeps only
            // the items int.TryParse accepts, giving "3,5".
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => int.TryParse(s, out id)));
        }

        #region 权限判断
        /// <summary>
        /// 判断是否有权限（编辑，删除，移交）
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FUserID"></param>
        /// <param name="FType"></param>
        /// <param name="FIDList"></param>
        /// <returns></returns>
        public string Is_QEDT_PowerStatus(int FBillID, int FUserID, string FType, string FIDList)
        {
            // An admin is allowed before any query runs, so the ID list is not inspected at all.
            if (IsAdminRole(FUserID)) //管理员允许操作
            {
                return "OK";
            }

            string sql = "";

            // Contact records are keyed by FEntryID and the others by FID; this column is matched
            // against the team table's FID in the filters below.
            string Fcolumn = FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID";
            //获取是哪一级权限 1-个人 2-部门及下级 4-全局
            int FUserType = MaxPower(FUserID, FBillID, FType);

            // Level 2 fills #User with the user's own employee and every employee reachable
            // downward through FSupEmpID, mapped back to their user IDs.
            if (FUserType == 2)
            {
                //根据人员FiD和部门id获取该部门的下级成员
                sql += Environment.NewLine + @"declare @FEmpID int;select @FEmpID = FEmpID from t_User tt inner join t_Emp t2 on tt.FEmpID=t2.FID where tt.FID=" + FUserID.ToString() + @"
                ;WITH T
                AS( 
                    SELECT FID,FSupEmpID,FName,0 L from t_Emp where FID=@FEmpID
                    UNION ALL 
                    SELECT U.FID,U.FSupEmpID,U.FName,L+1   
                    FROM t_Emp U INNER JOIN T ON U.FSupEmpID=T.FID  
                )
                SELECT t2.FID into #User FROM T 
                inner join t_User t2 on T.FID=t2.FEmpID";
            }
            else if (FUserType == 4)
            {
                // Level 4 fills #User with every user in the org-structure nodes the user belongs
                // to and in all their descendant nodes; MAXRECURSION 0 removes SQL Server's
                // default 100-level recursion cap.
                sql += Environment.NewLine + @";WITH T
                AS( 
                    SELECT FID,FParentID,FName,0 L from crm_OrgStructure where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID.ToString() + @")
                    UNION ALL 
                    SELECT U.FID,U.FParentID,U.FName,L+1   
                    FROM crm_OrgStructure U INNER JOIN T ON U.FParentID=T.FID  
                )
                SELECT DISTINCT FUserID into #User FROM T 
                inner join crm_OrgStructureEntry t0 on t0.FID=T.FID 
                inner join t_User t1 on t0.FUserID=t1.FID
                OPTION(MAXRECURSION 0)";
            }

            sql += Environment.NewLine;

            string FTableName = "";
            // Only these three bills get a base query selecting the requested records; the
            // permission filter below is appended to it with AND.
            if (FBillID == (int)EnumBillKey.CRM_Customer) //客户台账
            {
                FTableName = "crm_CustomerTeam";
                sql += Environment.NewLine + @"select 1 from crm_Customer where 1=1 and FID in(" + SafeIDList(FIDList) + ")";
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustContact) //联系人台账
            {
                FTableName = "crm_CustContactTeam";
                sql += Environment.NewLine + @"select 1 from crm_CustContact where 1=1 and FEntryID in(" + SafeIDList(FIDList) + ")";
            }
            else if (FBillID == (int)EnumBillKey.CRM_SaleLead) //销售线索台账
            {
                FTableName = "crm_SaleLeadTeam";
                sql += Environment.NewLine + @"select 1 from crm_SaleLead where 1=1 and FID in(" + SafeIDList(FIDList) + ")";
            }

            if (FUserType == 1) //个人权限
            {
                // Personal level: a record passes if it is assigned to the user (FToUser) or the
                // user is a non-banned (FBan=0) member of its team.
                sql += Environment.NewLine + @"and (FToUser=" + FUserID.ToString() + " or " + Fcolumn + " in(select DISTINCT FID from " + FTableName + " where FUserID=" + FUserID.ToString() + " and FBan=0))";
            }
            else if (FUserType == 2) //部门权限
            {
                // Department level: same test, but against any user in #User rather than only the
                // caller.
                sql += Environment.NewLine + @"and (FToUser in (select FID from #User) or " + Fcolumn + " in(select DISTINCT FID from " + FTableName + " where FUserID in(select FID from #User) and FBan=0))";
            }
            else if (FUserType == 3) //本级部门权限
            {
                // This level adds records assigned to anyone sharing an org-structure node with
                // the user, without building #User.
                sql += @"and (FToUser=" + FUserID.ToString() + " or " + Fcolumn + " in(select DISTINCT FID from " + FTableName + " where FUserID=" + FUserID.ToString() + " and FBan=0) or FToUser in(select FUserID from crm_OrgStructureEntry where FID in(select FID from crm_OrgStructureEntry where FUserID=" + FUserID.ToString() + ")))";
            }
            else if (FUserType == 4) //全局权限
            {
                // Global level: the personal test plus records assigned to any user collected in
                // #User by the level-4 CTE.
                sql += @"and (FToUser=" + FUserID.ToString() + " or " + Fcolumn + " in(select DISTINCT FID from " + FTableName + " where FUserID=" + FUserID.ToString() + " and FBan=0) or FToUser in(select FUserID from #User))";

            }

            // Drops the temp table within the same batch so a later call on the same connection
            // can create #User again.
            sql += Environment.NewLine + @"if object_id('tempdb..#user') is not null Begin
            drop table #user
            End ";

            sql += Environment.NewLine + @"if object_id('tempdb..#dept') is not null Begin
            drop table #dept
            End ";

            // Permission holds only if every requested ID returns a row. Example: "7,8,9" gives 3;
            // if only 7 and 9 pass, 2 rows come back and the check fails. The count is taken from
            // the raw list, so a duplicate ("7,7") or a non-integer item that SafeIDList drops
            // also makes the counts differ.
            int IDLength = FIDList.Split(',').Length;
            if (sqlHelper.GetDataSet(sql, null, CommandType.Text).Tables[0].Rows.Count == IDLength)
            {
                //针对台账移交 需加判断当前人是否有这些移交对象的公海的权限
                if (FType == "FTransfer")
                {
                    if (FBillID != (int)EnumBillKey.CRM_CustContact)
                    {
                        // Loads the sea table names for this bill before CheckCustSeaTran;
                        // contacts skip this sea check entirely.
                        SetBillTableName(FBillID);
                        //判断当前人是否有客户所属公海的管理权
                        string checkStatus = CheckCustSeaTran(FBillID, FIDList);
                        if (checkStatus != "OK")
                        {
                            // Any message other than "OK" from the sea check is passed back to the
                            // caller unchanged.
                            return checkStatus;
                        }
                    }
                }
                return "OK";
            }
            else
            {
                // A single ID gets "no permission for this data"; several IDs get "contains items
                // without permission, operation failed".
                if (IDLength == 1)
                {
                    return "无此数据的操作权限！";
                }
                else
                {
                    return "包含无权限项，操作失败！";
                }

            }
        }
        #endregion

        #region 客户、销售线索移交--判断目标成员的公海权限和公海保有量
        /// <summary>
        /// 成员公海权限和保有量判断
        /// </summary>
        /// <param name="_action">删除--delete , 添加--add</param>
        /// <param name="table">主表：crm_Customer:客户;crm_SaleLead:销售线索</param>
        /// <param name="LeaguerTable">成员表</param>
        /// <param name="SeaTable">公海表</param>
        /// <param name="FToUserID">目标成员</param>
        /// <param name="FIDs">要移交的名单FID列表，逗号分开</param>
        /// <param name="FToSeaID">目标公海</param>
        /// <returns></returns>
        public string ToUser_Sea_Power_Over(string _action, string table, string LeaguerTable, string SeaTable, int FToUserID, string FIDs, int FToSeaID)
        {
            //确认接收人是否为管理员
            if (IsAdminRole(FToUserID)) //管理员
            {
                // When the receiver is an admin, both the sea-membership and the capacity checks
                // are skipped.
                return "OK";
            }

            // This batch and the part appended below return three result sets in order: the
            // receiver's name, the target sea's name if the receiver is not a member of it, and
            // the name of the sea if it would overflow. STUFF over FOR XML PATH joins names with
            // "、" and strips the leading separator, giving NULL when no row matches.
            string sql = @"
            select FName from t_User where FID=" + FToUserID.ToString() + @"

            /*--成员的本级及上级
            ;WITH T
            AS( 
                SELECT FID,FParentID,FName from " + SeaTable + " where FID in(select FID from " + LeaguerTable + " where FUserID= " + FToUserID.ToString() + @")
                UNION ALL 
                SELECT U.FID,U.FParentID,U.FName   
                FROM " + SeaTable + @" U INNER JOIN T ON U.FID=T.FParentID
            )

            select FName=STUFF((SELECT '、'+FName FROM
            (
	            select t1.FName 
	            from " + table + @" tt
	            left join T t1 on tt.FToSeaID=t1.FID
	            where tt.FID in(" + SafeIDList(FIDs) + @") and isnull(t1.FID,0)=0
            )ss FOR XML PATH('')), 1, 1, '') 
            */
            
            /*select FName=STUFF((SELECT '、'+FName FROM
            (
	            select t2.FName 
	            from " + table + @" tt
	            left join " + LeaguerTable + " t1 on tt.FToSeaID=t1.FID  and t1.FUserID=" + FToUserID.ToString() + @"
	            left join " + SeaTable + @" t2 on tt.FToSeaID=t2.FID
	            where  tt.FID in(" + SafeIDList(FIDs) + @") and isnull(t1.FID,0)=0
            )ss FOR XML PATH('')), 1, 1, '')*/
            
            select FName=STUFF((SELECT '、'+FName FROM
            (
	            select t1.FName 
	            from " + SeaTable + @" t1
	            left join " + LeaguerTable + @" t2 on t1.FID=t2.FID and t2.FUserID=" + FToUserID.ToString() + @"
	            where t1.FID=" + FToSeaID.ToString() + @" and isnull(t2.FID,0)=0
            )ss FOR XML PATH('')), 1, 1, '')
            ";

            // The capacity check counts every item in FIDs as incoming and adds the records
            // already assigned to the receiver in that sea. A sea is flagged only when FMax > 0.
            // Example: FMax 50, receiver holds 48, FIDs "1,2,3" gives 48+3=51 > 50, so the name is
            // returned. With no existing records, the left join yields NULL, which isnull turns
            // into 0.
            sql += Environment.NewLine + @"
            /*select FName=STUFF((SELECT '、'+FName FROM
            (
	            select tt.* from
	            (
		            --查询客户对应公海的最大保有量和即将增量

		            select FToSeaID,max(t2.FMax)FMax,max(t2.FName)FName,COUNT(1) as addQty 
		            from " + table + @" tt
		            left join " + SeaTable + @" t2 on tt.FToSeaID=t2.FID
		            where  tt.FID in(" + SafeIDList(FIDs) + @")
		            and t2.FMax>0 --最大保有量需>0
		            group by FToSeaID
	            ) tt
	            inner join
	            (
		            select FToSeaID FSeaId ,COUNT(1) Qty 
		            from " + table + " where FToUser=" + FToUserID.ToString() + @"
		            group by FToSeaID
	            ) t1 on tt.FToSeaID=t1.FSeaId and t1.Qty+tt.addQty>tt.FMax
            )xx FOR XML PATH('')), 1, 1, '')*/
			select FName=STUFF((SELECT '、'+FName FROM
            (
	            select tt.* from
	            (
		            --查询对应公海的最大保有量和即将增量
					select t2.FID,max(t2.FMax)FMax,max(t2.FName)FName," + FIDs.Split(',').Length.ToString() + @" as addQty 
		            from " + SeaTable + @" t2 
		            where t2.FID=" + FToSeaID.ToString() + @"
		            and t2.FMax>0 --最大保有量需>0
		            group by t2.FID
	            ) tt
	            left join
	            (
		            select FToSeaID FSeaId ,COUNT(1) Qty 
		            from " + table + " where FToUser=" + FToUserID.ToString() + @"
		            group by FToSeaID
	            ) t1 on tt.FID=t1.FSeaId where isnull(t1.Qty,0)+tt.addQty>tt.FMax
            )xx FOR XML PATH('')), 1, 1, '')
            ";

            DataSet ds = sqlHelper.GetDataSet(sql, null, CommandType.Text);
            int FIDLength = FIDs.Split(',').Length;

            string FName = ds.Tables[0].Rows[0][0].ToString();
            // A NULL from STUFF becomes an empty string through DBNull's ToString, so the
            // empty-string tests below mean "no problem found".
            string NONameStr = ds.Tables[1].Rows[0][0].ToString();
            // Membership is checked before capacity, and only the first failure is reported.
            // Multi-item messages use <br/> to list names on separate lines of an HTML display.
            if (NONameStr != "")
            {
                if (FIDLength == 1)
                {
                    return FName + "无“" + NONameStr + "”公海权限！";
                }
                else
                {
                    return FName + "无以下公海池的权限：<br/>" + NONameStr;
                }
            }

            string overNameStr = ds.Tables[2].Rows[0][0].ToString();
            if (overNameStr != "")
            {
                if (FIDLength == 1)
                {
                    return FName + "【" + overNameStr + "】超出最大保有量！";
                }
                else
                {
                    return FName + "对应的以下公海池超出最大保有量：<br/>" + overNameStr;
                }
            }

            return "OK";
        }
        #endregion

        #region 公海删除 
        /// <summary>
        /// 判断是否为公海管理员和是否有作废的数据
        /// </summary>
        /// <param name="FTableName">台账名称</param>
        /// <param name="ManageTableName">公海管理员表名称</param>
        /// <param name="FUserID">当前操作人FID，即公海管理员FID</param>
        /// <param name="ID">公海编辑列表的FID</param>
        /// <returns></returns>
        public string Sea_IsBanAndPower(string FTableName, string ManageTableName, int FUserID, string ID)
        {
            if (IsAdminRole(FUserID)) //管理员
            {
                // Admins bypass both the banned-data test and the manager test.
                return "OK";
            }
            int IDLength = ID.Split(',').Length;

            // Two result sets: rows among the IDs marked FBan=1 in FTableName, then the seas the
            // user manages plus every descendant sea via FParentID, matched against the records'
            // FToSeaID. The second query reads SeaTable, ManageTable and Table, so
            // SetBillTableName must have run for the matching bill first.
            string sql = @"
            select 1 from " + FTableName + @" where FBan=1 and FID in(" + SafeIDList(ID) + @") --判断作废

            --管理员的本级及下级
            ;WITH T
            AS( 
                SELECT FID,FParentID from " + SeaTable + " where FID in(select FID from " + ManageTable + @" where FUserID=" + FUserID.ToString() + @")
                UNION ALL 
                SELECT U.FID,U.FParentID   
                FROM " + SeaTable + @" U INNER JOIN T ON U.FParentID=T.FID
            )
            select 1 from T where FID in(select FToSeaID from " + Table + @" where FID in(" + SafeIDList(ID) + @")) --判断是否为公海管理员";

            DataSet ds = sqlHelper.GetDataSet(sql, null, CommandType.Text);
            // Banned data is rejected before permission is considered, even for a sea manager.
            if (ds.Tables[0].Rows.Count > 0) //存在作废数据
            {
                if (IDLength == 1)
                {
                    return "数据已作废，不允许进行业务操作！";
                }
                else
                {
                    return "包含已作废数据，操作失败！";
                }

            }
            else if (ds.Tables[1].Rows.Count > 0) //判断是否为公海管理员
            {
                return "OK";
            }
            else
            {
                if (IDLength == 1)
                {
                    return "无此数据的操作权限！";
                }
                else
                {
                    return "包含无权限项，操作失败！";
                }
            }
        }
        #endregion

        #region 根据传进来的Fid来给类变量赋值
        /// <summary>
        /// 根据传进来的Fid来给类变量赋值
        /// </summary>
        /// <param name="FBillID"></param>
        private void SetBillTableName(int FBillID)
        {
            // Clears five names so that a bill setting only some of them leaves the rest empty
            // instead of keeping the previous bill's values; TeamTable is not cleared here. An
            // unmatched bill ID leaves these five empty.
            Table = "";
            LeaguerTable = "";
            SeaTable = "";
            ManageTable = "";
            ViewTable = "";
            //crm_Customer:客户表;crm_CustomerSeaLeaguerUser:客户公海成员表;crm_CustomerSea:客户公海表;crm_CustomerSeaManageUser:客户公海管理员表;view_crm_CustomerInfo:客户信息视图
            //客户  客户台账
            if (FBillID == (int)EnumBillKey.CRM_Customer || FBillID == 55)
            {
                Table = "crm_Customer";
                LeaguerTable = "crm_CustomerSeaLeaguerUser";
                SeaTable = "crm_CustomerSea";
                ManageTable = "crm_CustomerSeaManageUser";
                TeamTable = "crm_CustomerTeam";
                ViewTable = "view_crm_CustomerInfo";
            }
            //联系人
            else if (FBillID == (int)EnumBillKey.CRM_CustContact)
            {
                Table = "crm_CustContact";
                TeamTable = "crm_CustContactTeam";
                ViewTable = "view_crm_CustContact";
            }
            //销售线索    销售线索台账
            else if (FBillID == (int)EnumBillKey.CRM_SaleLead || FBillID == 57)
            {
                Table = "crm_SaleLead";
                LeaguerTable = "crm_SaleLeadSeaLeaguerUser";
                SeaTable = "crm_SaleLeadSea";
                ManageTable = "crm_SaleLeadSeaManageUser";
                TeamTable = "crm_SaleLeadTeam";
                ViewTable = "view_crm_SaleLead";
            }
            //客户服务
            else if (FBillID == 63)
            {
                // Bill 63 sets only Table; OperationLog names its records by FServiceNo.
                Table = "crm_WorkServiceReq";
            }
            //销售线索公海
            else if (FBillID == (int)EnumBillKey.CRM_SaleLeadSea)
            {
                Table = "crm_SaleLeadSea";
                ViewTable = "view_crm_SaleLeadSea";
                LeaguerTable = "crm_SaleLeadSeaLeaguerUser";
                SeaTable = "crm_SaleLeadSea";
                ManageTable = "crm_SaleLeadSeaManageUser";
            }
            //客户公海
            else if (FBillID == (int)EnumBillKey.CRM_CustomerSea)
            {
                Table = "crm_CustomerSea";
                ViewTable = "view_crm_CustomerSea";
                LeaguerTable = "crm_CustomerSeaLeaguerUser";
                SeaTable = "crm_CustomerSea";
                ManageTable = "crm_CustomerSeaManageUser";
            }
        }
        #endregion

        #region 获取指定客户的联系人列表
        /// <summary>
        /// 客户--联系人（TAB页）
        /// </summary>
        /// <param name="FCustID"></param>
        /// <param name="PageIndex"></param>
        /// <param name="Limit"></param>
        /// <returns></returns>
        public DataSet GetOneCustContactList(int FCustID, int PageIndex, int Limit)
        {
            // PageIndex arrives 1-based and is made 0-based. Example: page 3 with Limit 10 keeps
            // rows with num > 20, that is, rows 21 to 30 by FEntryID descending.
            PageIndex--;
            string sql = @"
			select top " + Limit.ToString() + @" * from 
			(
				select ROW_NUMBER()over(order by FEntryID desc) num,t1.FEntryID,t1.FID,t1.FName,t1.FPost,t1.FPhone,t1.FBan,t1.FMobilePhone,t1.FEmail,t1.FBillerDate,t1.FDeptName,
				t1.FSexText,t1.CustomerName,t1.FBillerName,t1.FPlantArea,t1.FDivision from view_crm_CustContact t1
                where t1.FID=@FCustID 
			) tab where tab.num>" + (PageIndex * Limit).ToString();

            // The customer ID is passed as a SQL parameter, while the paging numbers are spliced
            // in as integer text.
            SqlParameter[] parameters ={ new SqlParameter("@FCustID", FCustID)};
            return sqlHelper.GetDataSet(sql, parameters, CommandType.Text);
        }
        #endregion

        #region 客户、联系人、销售线索操作日志管理
        /// <summary>
        /// Inserts one crm_OperationLog row per ID in FObjIDs, with FOperType followed by the
        /// record's name in parentheses as the logged operation text. The IDs are split by the
        /// database function obj_SplitString and joined back to the bill's table to fetch that
        /// name.
        /// </summary>
        public void OperationLog(int FBillID, string FObjIDs, int FOperUserID, string FOperType)
        {
            try
            {
                // Table must be set for this bill before the join below can name the source table.
                SetBillTableName(FBillID);
                string cualumn1 = FBillID == (int)EnumBillKey.CRM_CustContact ? "FEntryID" : "FID";
                // Contacts join on FEntryID; bill 63 takes the display text from FServiceNo
                // instead of FName.
                string cualumn2 = FBillID == 63 ? "FServiceNo" : "FName";
                // Single quotes in FOperType are doubled so the text stays one SQL string literal.
                string sql = @"
                insert into crm_OperationLog(FBillID,FObjID,FOperUserID,FOperType,FDate)
                select " + FBillID.ToString() + @",[Value]," + FOperUserID.ToString() + @",'" + (FOperType ?? "").Replace("'", "''") + @"('+t2.FName+')',getdate() from [dbo].[obj_SplitString]('" + SafeIDList(FObjIDs) + @"', ',', 1) t1
                left join(select " + cualumn1 + " FID," + cualumn2 + " FName from " + Table + " where " + cualumn1 + " in(" + SafeIDList(FObjIDs) + @")) t2 on t1.[Value]=t2.FID
                ";
                // Any failure here, including a bad bill ID, is swallowed, so logging never
                // interrupts the caller's operation and the caller gets no error.
                sqlHelper.ExecuteNonQuery(sql, CommandType.Text);
            }
            catch {}
        }

        /// <summary>
        /// 删除日志管理
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FObjIDs"></param>
        /// <param name="FOperUserID"></param>
        /// <param name="FOperType"></param>
        public void DeleteOperationLog(int FBillID, string FObjIDs, int FOperUserID, string FOperType)
        {
            try
            {
                SetBillTableName(FBillID);
                // Deletes only rows whose FBillID, FOperUserID and FOperType all match exactly,
                // restricted to the given object IDs. Errors are swallowed as in OperationLog.
                string sql = @"
                delete from crm_OperationLog where FBillID=" + FBillID.ToString() + @" and FOperUserID=" + FOperUserID.ToString() + @"
                and FOperType='" + (FOperType ?? "").Replace("'", "''") + "' and FObjID in(" + SafeIDList(FObjIDs) + @")";
                sqlHelper.ExecuteNonQuery(sql, CommandType.Text);
            }
            catch { }

        }

        /// <summary>
        /// 获取客户、联系人、销售线索操作日志
        /// </summary>
        /// <param name="FBillID"></param>
        /// <param name="FID"></param>
        /// <param name="FPage"></param>
        /// <param name="FLimit"></param>
        /// <returns></returns>
        public DataSet GetOperationLog(int FBillID, int FID, int FPage, int FLimit)
        {
            // Chooses the table that supplies the object's name for each of the three bills;
            // contacts are matched on FEntryID.
            string TableName = "";
            string column = "FID";
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                TableName = "crm_Customer";
            }
            if (FBillID == (int)EnumBillKey.CRM_CustContact)
            {
                TableName = "crm_CustContact";
                column = "FEntryID";
            }
            if (FBillID == (int)EnumBillKey.CRM_SaleLead)
            {
                TableName = "crm_SaleLead";
            }
            // FPage is made 0-based. Example: FPage 2 with FLimit 20 returns num 21 to 40, newest
            // entries first.
            FPage--;
            // Rows are numbered by FDate descending into #table, paged from it, and #table is
            // dropped in the same batch. A default avatar path fills in when the user has none,
            // and FDate is split into a date string (style 23) and a time string (style 8).
            string sql = @"
            select ROW_NUMBER()over(order by FDate desc) num,tt.*,t1.FName as FUserName,isnull(t2.FHeadPortraitUrl,'/images/employee_default_120_120.png') FHeadPortraitUrl,
            case tt.FBillID when 53 then '客户' when 54 then '联系人' when 56 then '销售线索' else 'CRM对象' end as FBillName,
            t3.FName as FObjName,CONVERT(varchar(100), FDate, 23) FYMD,CONVERT(varchar(100), FDate,8) FMMHHss
            into #table from crm_OperationLog tt
            left join t_User t1 on tt.FOperUserID=t1.FID
            left join crm_User t2 on t1.FID=t2.FID
            left join " + TableName + @" t3 on t3."+column+@"=tt.FObjID
            where FBillID=" + FBillID.ToString() + " and FObjID=" + FID.ToString() + @"
            select top " + FLimit.ToString() + @" * from #table where num>" + (FPage * FLimit).ToString() + @" order by num
            drop table #table";
            return sqlHelper.GetDataSet(sql, null, CommandType.Text);
        }


        #endregion
    }
}
