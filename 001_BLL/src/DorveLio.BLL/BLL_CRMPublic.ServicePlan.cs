/*
 * Manages a service work order's plans, its service mode and its start and end service records. A
 * plan's status is an index into PlanStatus. Before each transition, PlanStatusIn confirms that
 * every targeted plan belongs to the given work order and sits in an allowed source status; the
 * change is then written and logged through OperationLog under key 63. Mode and record changes
 * first check the work order's status through GetWorkServerStatic. Non-blank free text must pass
 * TextSecCheck before it is saved. Multi-statement writes are bundled into one ExecuteSqlTranParas
 * or ActionSaveData call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        #region 方案分配
        /// <summary>
        /// 方案状态(crm_WorkServicePlan.FStatus = 下标)：0保存 1审批中 2审批通过 3取消执行 4标记
        /// </summary>
        static readonly string[] PlanStatus = { "Save", "Audit", "Approval", "Cancel", "Login" };
        /// <summary>
        /// These log-text names are index-aligned with PlanStatus, so both arrays must keep the
        /// same order and length.
        /// </summary>
        static readonly string[] PlanStatusName = { "保存", "审批中", "审批通过", "取消执行", "标记" };
        /// <summary>
        /// 转入各状态前方案须处于的状态
        /// </summary>
        static readonly string[] PlanStatusFrom = { "0", "0", "0,1", "1,2,4", "2" };

        /// <summary>
        /// Shared column list, without the select keyword, that ends with the FROM and joins, so
        /// callers append only a where clause. Technician ids and names are folded into comma lists
        /// per plan with for xml path.
        /// </summary>
        const string PlanSelect = @"t1.*,t2.FServiceNo,t2.FServiceCustName,t3.FName FBillerName,
            case t1.FStatus when 0 then '保存' when 1 then '审批中' when 2 then '审批通过' when 3 then '取消执行' when 4 then '标记' else '状态异常' end FStatusText,
            stuff((select ','+convert(nvarchar(10),te.FTechUserID) from crm_WorkServicePlan_Entry te where te.FPlanID=t1.FEntryID for xml path('')),1,1,'') FTechUserID,
            stuff((select ','+tu.FName from crm_WorkServicePlan_Entry te inner join t_User tu on te.FTechUserID=tu.FID where te.FPlanID=t1.FEntryID for xml path('')),1,1,'') FTechUserName
            from crm_WorkServicePlan t1
            left join crm_WorkServiceReq t2 on t1.FWorkServiceID=t2.FID
            left join t_User t3 on t1.FBillerID=t3.FID ";

        /// <summary>
        /// 获取方案列表：[0] count，[1] 当前页
        /// </summary>
        /// <param name="FID">工单ID(方案分组)，0为全部</param>
        public DataSet GetServerPlanList(int FID, int Page, string Search, int Limit)
        {
            // Converts Page to zero-based: page 1 skips 0 rows, and page 3 with Limit 10 skips 20.
            Page--;
            Search = Search == null ? "" : Search.Trim();
            // The same where clause feeds both the count and the page query, so the total matches
            // the filtered list. FID 0 turns off the work order filter.
            string where = " where (@FID=0 or t1.FWorkServiceID=@FID)" + (Search == "" ? "" : " and (t1.FPlanContent like @Search or t2.FServiceNo like @Search or t2.FServiceCustName like @Search)");
            string SQLStr = @"
            select count(1) [count] from crm_WorkServicePlan t1 left join crm_WorkServiceReq t2 on t1.FWorkServiceID=t2.FID" + where + @"
            select top " + Limit + " * from (select row_number()over(order by t1.FEntryID desc) num," + PlanSelect + where + ") a where a.num>" + (Limit * Page) + " order by a.num";
            return sqlHelper.GetDataSet(SQLStr, new SqlParameter[] { new SqlParameter("@FID", FID), new SqlParameter("@Search", "%" + Search + "%") });
        }

        /// <summary>
        /// 查询一条方案(含技术人员)
        /// </summary>
        public DataTable GetOneServerPlan(int FID)
        {
            return sqlHelper.ExecuteQuery("select " + PlanSelect + " where t1.FEntryID=@FID", new SqlParameter[] { new SqlParameter("@FID", FID) });
        }

        /// <summary>
        /// 保存方案并变更状态。Data：{"FWorkServiceID","FPlanContent","FStartDate","FEndDate","Entry":[{"FTechUserID"}]}
        /// </summary>
        /// <returns>方案ID，或提示信息</returns>
        public string SubmitServerPlan(int FUserID, string ChageReqStatus, string Data, int FID, string SubmitType)
        {
            // An unknown status name gives index -1 and is rejected below.
            int Status = Array.IndexOf(PlanStatus, ChageReqStatus);
            JObject jo = (JObject)JsonConvert.DeserializeObject(Data);
            int WorkServiceID;
            if (Status < 0 || jo["FWorkServiceID"] == null || !int.TryParse(jo["FWorkServiceID"].ToString(), out WorkServiceID))
            {
                return "参数错误";
            }
            // The work order must exist and must not have FServiceStatus 9.
            if (sqlHelper.ExecuteScalar("select count(1) from crm_WorkServiceReq where FServiceStatus<>9 and FID=@FID", new SqlParameter[] { new SqlParameter("@FID", WorkServiceID) }) <= 0)
            {
                return "服务工单不存在或已结单";
            }
            bool IsEdit = SubmitType == "edit";
            // An edit requires the stored plan to be in a status that PlanStatusFrom allows for
            // the target. A new plan may only start as Save, Audit or Approval (index 2 or lower).
            if (IsEdit ? !PlanStatusIn(FID.ToString(), WorkServiceID.ToString(), PlanStatusFrom[Status]) : Status > 2)
            {
                return "方案状态已更新，无法进行修改";
            }
            if (jo["FPlanContent"] != null && jo["FPlanContent"].ToString().Trim() != "")
            {
                // When TextSecCheck does not return "ok", its Result text is returned and nothing
                // is saved.
                var res = TextSecCheck(jo["FPlanContent"].ToString());
                if (res.Code != "ok")
                {
                    return res.Result.ToString();
                }
            }

            // Both branches end by selecting the plan id, the existing FID on edit or the new
            // identity on insert.
            string sql = IsEdit ? @"
                update crm_WorkServicePlan set FPlanContent=@FPlanContent,FStartDate=@FStartDate,FEndDate=@FEndDate,FStatus=@FStatus,FModifierID=@FUserID,FModifierDate=getdate() where FEntryID=@FID;
                select @FID;" : @"
                insert into crm_WorkServicePlan(FWorkServiceID,FPlanContent,FStartDate,FEndDate,FStatus,FBillerID,FBillerDate)
                values(@FWorkServiceID,@FPlanContent,@FStartDate,@FEndDate,@FStatus,@FUserID,getdate());
                SELECT SCOPE_IDENTITY();";
            SqlParameter[] parameters ={
                    new SqlParameter("@FID",FID),
                    new SqlParameter("@FWorkServiceID",WorkServiceID),
                    new SqlParameter("@FPlanContent",SqlNull(jo["FPlanContent"])),
                    new SqlParameter("@FStartDate",SqlNull(jo["FStartDate"])),
                    new SqlParameter("@FEndDate",SqlNull(jo["FEndDate"])),
                    new SqlParameter("@FStatus",Status),
                    new SqlParameter("@FUserID",FUserID),
                };

            Dictionary<Object[], SqlParameter[]> Dic = new Dictionary<Object[], SqlParameter[]>();
            // Clears the plan's existing technicians first, so the entry list below replaces them.
            // A missing or empty Entry leaves the plan with no technicians.
            Dic.Add(new object[] { Guid.NewGuid(), "delete from crm_WorkServicePlan_Entry where FPlanID={0}" }, null);
            JArray ja = jo["Entry"] as JArray;
            if (ja != null && ja.Count > 0)
            {
                string strValues = "";
                List<SqlParameter> values = new List<SqlParameter>();
                for (int i = 0; i < ja.Count; i++)
                {
                    // Builds a single insert from union-all selects with one numbered parameter
                    // per technician. For example, two entries give "select {0},@FTechUserID0
                    // union all select {0},@FTechUserID1".
                    strValues += (strValues == "" ? "select" : " union all select") + " {0},@FTechUserID" + i;
                    values.Add(new SqlParameter("@FTechUserID" + i, SqlNull(ja[i]["FTechUserID"])));
                }
                Dic.Add(new object[] { Guid.NewGuid(), "insert into crm_WorkServicePlan_Entry(FPlanID,FTechUserID) " + strValues }, values.ToArray());
            }

            object result = sqlHelper.ActionSaveData(sql, parameters, Dic);
            int id;
            // Only a positive integer result counts as a save and is logged; any other result is a
            // message and is returned unchanged.
            if (int.TryParse(result.ToString(), out id) && id > 0)
            {
                OperationLog(63, WorkServiceID.ToString(), FUserID, "方案" + PlanStatusName[Status]);
            }
            return result.ToString();
        }

        /// <summary>
        /// 确认方案分配(审批通过)，FID可用||或,隔开批量确认
        /// </summary>
        public string ConfirmServerPlan(string FID, string FWorkServiceID, int FUserID)
        {
            return ChangeServerPlanStatus(FID, FWorkServiceID, FUserID, "0,1", 2, "方案确认");
        }

        /// <summary>
        /// 方案取消审核(审批通过退回保存)，FID可用||或,隔开批量操作
        /// </summary>
        public string CancelServerPlan(string FID, string FWorkServiceID, int FUserID)
        {
            return ChangeServerPlanStatus(FID, FWorkServiceID, FUserID, "2", 0, "方案取消审核");
        }

        string ChangeServerPlanStatus(string FID, string FWorkServiceID, int FUserID, string From, int To, string OperType)
        {
            // Accepts ids separated by || or commas, so "3||5" becomes "3,5". Both lists must pass
            // IsIdList before they are spliced into the SQL.
            FID = (FID ?? "").Replace("||", ",");
            FWorkServiceID = (FWorkServiceID ?? "").Replace("||", ",");
            if (!IsIdList(FID) || !IsIdList(FWorkServiceID))
            {
                return "参数错误";
            }
            // Every listed plan must be in one of the From statuses; if even one has changed in
            // the meantime, none are updated.
            if (!PlanStatusIn(FID, FWorkServiceID, From))
            {
                return "方案状态已更新，无法进行修改";
            }
            string sql = "update crm_WorkServicePlan set FStatus=" + To + ",FModifierID=@FUserID,FModifierDate=getdate() where FEntryID in(" + FID + ")";
            try
            {
                // Success means at least one row changed. An exception is returned as its message
                // instead of being thrown.
                if (sqlHelper.ExecuteNonQuery(sql, new SqlParameter[] { new SqlParameter("@FUserID", FUserID) }) > 0)
                {
                    OperationLog(63, FWorkServiceID, FUserID, OperType);
                    return "OK";
                }
                return "操作失败";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 删除方案(保存或取消执行状态)，FEntryID可用||隔开批量删除
        /// </summary>
        public string DeleteServerPlan(int FUserID, string FEntryID, int FWorkServiceID)
        {
            FEntryID = (FEntryID ?? "").Replace("||", ",");
            if (!IsIdList(FEntryID))
            {
                return "参数错误";
            }
            // Only Save (0) and Cancel (3) plans can be deleted, and all of them must belong to
            // the given work order.
            if (!PlanStatusIn(FEntryID, FWorkServiceID.ToString(), "0,3"))
            {
                return "只能删除保存或取消执行状态的方案";
            }
            Dictionary<Object[], SqlParameter[]> Dic = new Dictionary<Object[], SqlParameter[]>();
            // The technician entries are deleted before their plans, within the same batch.
            Dic.Add(new object[] { Guid.NewGuid(), "delete from crm_WorkServicePlan_Entry where FPlanID in(" + FEntryID + ")" }, null);
            Dic.Add(new object[] { Guid.NewGuid(), "delete from crm_WorkServicePlan where FEntryID in(" + FEntryID + ")" }, null);
            string sResult = sqlHelper.ExecuteSqlTranParas(Dic);
            if (sResult == "OK")
            {
                OperationLog(63, FWorkServiceID.ToString(), FUserID, "删除方案");
            }
            return sResult;
        }

        /// <summary>
        /// 方案(FID可多个)是否都属于该工单且处于指定状态
        /// </summary>
        bool PlanStatusIn(string FID, string FWorkServiceID, string FStatus)
        {
            // Compares the matching row count with the number of listed ids, so "3,5" needs both
            // rows to match. A repeated id such as "3,3" matches one row but counts as two ids, so
            // the check returns false.
            return sqlHelper.ExecuteScalar("select count(1) from crm_WorkServicePlan where FEntryID in(" + FID + ") and FWorkServiceID in(" + FWorkServiceID + ") and FStatus in(" + FStatus + ")") == FID.Split(',').Length;
        }
        #endregion

        #region 服务派发
        /// <summary>
        /// Index-aligned pair: the English name is stored in FServiceMode and the Chinese name goes
        /// into the log text.
        /// </summary>
        static readonly string[] ServiceModes = { "Report", "Analyze", "Plan", "Dispatch" };
        static readonly string[] ServiceModeNames = { "报备", "分析", "方案", "派发" };

        /// <summary>
        /// 更改服务类型（报备、分析、方案、派发），更新服务公司，并把服务人员加入工单及服务客户的团队
        /// </summary>
        public string UpdateServiceType(int FUserID, int FID, string Type, string ServiceCompany, string ServiceUser)
        {
            int Mode = Array.IndexOf(ServiceModes, Type);
            ServiceUser = ServiceUser ?? "";
            // Mode must be known, ServiceUser must be empty or an id list, and ServiceCompany must
            // be empty or an integer.
            if (Mode < 0 || (ServiceUser != "" && !IsIdList(ServiceUser)) || ((ServiceCompany ?? "") != "" && !int.TryParse(ServiceCompany, out _)))
            {
                return "参数错误";
            }
            // The condition text admits FServiceStatus 1 or 2 through 5; a work order in any other
            // status blocks the change.
            if (!GetWorkServerStatic(FID.ToString(), "1 or FServiceStatus between 2 and 5"))
            {
                return "服务工单状态已更新，无法进行修改";
            }
            string sql = @"
            update crm_WorkServiceReq set FServiceMode=@Type,FCompany=isnull(@FCompany,FCompany) where FID=@FID";
            if (ServiceUser != "")
            {
                // Adds each service user to the work order's user list and to the service
                // customer's team with FPower 0. Pairs that already exist are skipped, so repeated
                // calls add no duplicates.
                sql += @"
            insert into crm_WorkServiceReq_User(FWorkServiceID,FUserID,FObjectID)
            select t2.FID,t1.FID,t2.FServiceCustID from t_User t1 inner join crm_WorkServiceReq t2 on t2.FID=@FID
            where t1.FID in(" + ServiceUser + @") and not exists(select 1 from crm_WorkServiceReq_User tw where tw.FWorkServiceID=t2.FID and tw.FUserID=t1.FID and tw.FObjectID=t2.FServiceCustID)
            insert into crm_CustomerTeam(FID,FUserID,FPower)
            select t2.FServiceCustID,t1.FID,0 from t_User t1 inner join crm_WorkServiceReq t2 on t2.FID=@FID
            where t1.FID in(" + ServiceUser + @") and not exists(select 1 from crm_CustomerTeam tc where tc.FID=t2.FServiceCustID and tc.FUserID=t1.FID)";
            }
            SqlParameter[] paras = {
                new SqlParameter("@FID", FID),
                new SqlParameter("@Type", Type),
                new SqlParameter("@FCompany", SqlNull(ServiceCompany)),
            };
            // The update and both inserts run as one statement text in a single
            // ExecuteSqlTranParas call.
            string sResult = sqlHelper.ExecuteSqlTranParas(new Dictionary<Object[], SqlParameter[]> { { new object[] { Guid.NewGuid(), sql }, paras } });
            if (sResult == "OK")
            {
                OperationLog(63, FID.ToString(), FUserID, "服务类型:" + ServiceModeNames[Mode]);
            }
            return sResult;
        }
        #endregion

        #region 服务备案
        /// <summary>
        /// 备案列名前缀：Type 1 开始服务，2 结束服务(图片 crm_WorkServiceImages.FType = Type+1)
        /// </summary>
        static string DispatchColumn(int Type)
        {
            // Any other Type returns null, which every caller treats as invalid input.
            return Type == 1 ? "FStart" : Type == 2 ? "FEnd" : null;
        }

        /// <summary>
        /// 开始服务和结束服务：更新服务备案内容与图片
        /// </summary>
        /// <returns>工单ID，或提示信息</returns>
        public string UpdateServiceDispatch(int FUserID, int FID, int Type, string Content, string ImagePaths)
        {
            string p = DispatchColumn(Type);
            if (p == null)
            {
                return "参数错误";
            }
            // Records may be changed only while the work order status is 4 or 5.
            if (!GetWorkServerStatic(FID.ToString(), "4 or FServiceStatus=5"))
            {
                return "服务工单状态已更新，无法进行修改";
            }
            if ((Content ?? "").Trim() != "")
            {
                var res = TextSecCheck(Content);
                if (res.Code != "ok")
                {
                    return res.Result.ToString();
                }
            }
            // Creates the dispatch row on first use, then fills the FStart* or FEnd* columns; for
            // example, Type 2 sets FEndUserID, FEndDate and FEndContent. The images stored for
            // this type are deleted so that the new set replaces them.
            string sql = @"
            if not exists(select 1 from crm_WorkServiceDispatch where FWorkServiceID=@FID)
            begin
                insert into crm_WorkServiceDispatch(FWorkServiceID) values(@FID)
            end
            update crm_WorkServiceDispatch set " + p + "UserID=@FUserID," + p + "Date=getdate()," + p + @"Content=@Content where FWorkServiceID=@FID
            delete from crm_WorkServiceImages where FWorkServiceID=@FID and FType=@FType
            ";
            List<SqlParameter> values = new List<SqlParameter> {
                new SqlParameter("@FID", FID),
                new SqlParameter("@FUserID", FUserID),
                new SqlParameter("@Content", SqlNull(Content)),
                new SqlParameter("@FType", Type + 1),
            };
            // Null or the literal "null" means no images. Empty segments are dropped, so
            // "a.jpg,,b.jpg" gives two images.
            string[] arrlist = ImagePaths == null || ImagePaths == "null" ? new string[0] : ImagePaths.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < arrlist.Length; i++)
            {
                // The images go in as one insert from union-all selects, each with its own
                // numbered parameter.
                sql += (i == 0 ? "insert into crm_WorkServiceImages(FWorkServiceID,FType,FUrl) select" : " union all select") + " @FID,@FType,@Images" + i;
                values.Add(new SqlParameter("@Images" + i, arrlist[i]));
            }
            string sResult = sqlHelper.ExecuteSqlTranParas(new Dictionary<Object[], SqlParameter[]> { { new object[] { Guid.NewGuid(), sql }, values.ToArray() } });
            if (sResult != "OK")
            {
                return sResult;
            }
            OperationLog(63, FID.ToString(), FUserID, Type == 1 ? "开始服务" : "结束服务");
            // Success returns the work order id rather than "OK".
            return FID.ToString();
        }

        /// <summary>
        /// 清空某类服务备案(内容与图片)
        /// </summary>
        public string ResetServiceDispatch(int FUserID, int FID, int Type)
        {
            string p = DispatchColumn(Type);
            if (p == null)
            {
                return "参数错误";
            }
            if (!GetWorkServerStatic(FID.ToString(), "4 or FServiceStatus=5"))
            {
                return "服务工单状态已更新，无法进行修改";
            }
            string sql = @"
            update crm_WorkServiceDispatch set " + p + "UserID=null," + p + "Date=null," + p + @"Content=null where FWorkServiceID=@FID
            delete from crm_WorkServiceImages where FWorkServiceID=@FID and FType=@FType";
            SqlParameter[] paras = { new SqlParameter("@FID", FID), new SqlParameter("@FType", Type + 1) };
            string sResult = sqlHelper.ExecuteSqlTranParas(new Dictionary<Object[], SqlParameter[]> { { new object[] { Guid.NewGuid(), sql }, paras } });
            if (sResult == "OK")
            {
                OperationLog(63, FID.ToString(), FUserID, Type == 1 ? "重置开始服务" : "重置结束服务");
            }
            return sResult;
        }

        /// <summary>
        /// 获取服务备案：[0] 内容(FContent,FDate,FUserID,FUserName)，[1] 图片
        /// </summary>
        public DataSet GetServiceDispatch(int FID, int Type)
        {
            string p = DispatchColumn(Type);
            if (p == null)
            {
                // An unknown Type returns an empty DataSet with no tables.
                return new DataSet();
            }
            // Returns the prefixed columns under neutral names, so both types produce the same
            // result shape.
            string SQLStr = @"
            select t1.FWorkServiceID," + p + "Content FContent," + p + "Date FDate," + p + "UserID FUserID,t2.FName FUserName from crm_WorkServiceDispatch t1 left join t_User t2 on t1." + p + @"UserID=t2.FID where t1.FWorkServiceID=@FID
            select * from crm_WorkServiceImages where FWorkServiceID=@FID and FType=@FType";
            return sqlHelper.GetDataSet(SQLStr, new SqlParameter[] { new SqlParameter("@FID", FID), new SqlParameter("@FType", Type + 1) });
        }
        #endregion
    }
}
