/*
 * Saves, deletes, closes and confirms CRM service work orders, with each public method checking
 * the user's button permission and the order's current FServiceStatus before it writes.
 * SubmitWorkServer builds one main insert or update statement, then queues dependent statements in
 * a dictionary keyed by a fresh Guid and the SQL text, with their parameters as the values. These
 * queued statements hold {0} where the work order id goes, and the main statement returns that id
 * through its final SELECT. The dictionary is handed to ActionSaveData or ExecuteSqlTranParas
 * together, and operation log entries are written after a successful save.
 */
using DorveLio.Module;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DorveLio.BLL
{
    public partial class BLL_CRMPublic
    {
        /// <summary>
        /// 提交服务工单
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="ImagePaths"></param>
        /// <param name="ProductData"></param>
        /// <param name="FSubmit"></param>
        /// <param name="SubmitType"></param>
        /// <returns></returns>
        public string SubmitWorkServer(string Data, string ImagePaths, string ProductData, string FSubmit, string SubmitType, int FID,int FUserID, string ServiceUser)
        {           
            // Each key is a new object array led by a new Guid, so adding two statements with the
            // same SQL text never collides.
            Dictionary<Object[], SqlParameter[]> Dic = new Dictionary<Object[], SqlParameter[]>();
            // Data must be a JSON object, and FServiceType, FReqCustID and FServiceCustID are read
            // below without a null check, so they must be present.
            JObject jo = (JObject)JsonConvert.DeserializeObject(Data);

            // "add" is checked against the create permission and any other SubmitType against the
            // edit permission; any answer other than "OK" is returned as the message.
            string Actiontype = IsHave_WorkServer_BtnJurisdiction(FUserID, SubmitType == "add" ? "新建" : "编辑");
            // Nothing has been written yet, so returning here leaves the database untouched.
            if (Actiontype != "OK")
            {
                return Actiontype;
            }           
            //获取当前日期生成的服务编号
            string  FServiceNo = GetSP_WorkServerNo(DateTime.Now.ToString("yyyyMMdd"));

            // On insert, the final SELECT SCOPE_IDENTITY() returns the new work order id, which
            // stands in for {0} in the queued statements.
            string sql = @"
                insert into crm_WorkServiceReq(FServiceType,FServiceNo,FServiceSrc,FServiceStatus,FSubmitDate,FReqCustID,FSubmit,FHMIBrand,FHMISupplier,FPLCBrand,FPLCSupplier,FPluralisticBrand,FpluralisticSupplier,FProblemDes,FServiceCustID,FServiceCustName,FContacts,FDept,FTelPhonoe,FDate,FAddress,FCompany,FFromCompany,FPost,FPlantArea,FDivision,FProject)
                values(@FServiceType,@FServiceNo,888,3,getdate(),@FReqCustID,@FSubmit,@FHMIBrand,@FHMISupplier,@FPLCBrand,@FPLCSupplier,@FPluralisticBrand,@FpluralisticSupplier,@FProblemDes,@FServiceCustID,@FServiceCustName,@FContacts,@FDept,@FTelPhonoe,@FDate,@FAddress,@FCompany,@FFromCompany,@FPost,@FPlantArea,@FDivision,@FProject);
                SELECT SCOPE_IDENTITY(); " + Environment.NewLine;

            //修改
            if (SubmitType == "edit")
            {
                // Editing is allowed only while the order is in status 1 or 3, the same statuses
                // RemoveWorkServer accepts.
                if (!GetWorkServerStatic(FID.ToString(),"1 or FServiceStatus=3"))
                {
                    return "服务工单状态已更新，无法进行修改";
                }
                // The update keeps FServiceNo, FServiceSrc, FServiceStatus, FSubmitDate, FSubmit
                // and FFromCompany as they are, and ends with select @FID so the edit path also
                // returns the order id.
                sql = @"
                update crm_WorkServiceReq set FReqCustID=@FReqCustID,FServiceType=@FServiceType,FHMIBrand=@FHMIBrand,FHMISupplier=@FHMISupplier,FPLCBrand=@FPLCBrand,FPLCSupplier=@FPLCSupplier,FPluralisticBrand=@FPluralisticBrand,FPost=@FPost,FPlantArea=@FPlantArea,FDivision=@FDivision,FProject=@FProject
                ,FpluralisticSupplier=@FpluralisticSupplier,FProblemDes=@FProblemDes,FServiceCustID=@FServiceCustID,FServiceCustName=@FServiceCustName,FContacts=@FContacts,FDept=@FDept,FTelPhonoe=@FTelPhonoe,FDate=@FDate,FAddress=@FAddress,FCompany=@FCompany
                where FID=@FID ;
                select @FID; " + Environment.NewLine;

                // On edit, the images, product lines and users are deleted first and then written
                // again from the submitted data. Only images with FType=1 are cleared, which
                // matches the type the insert below gives uploaded images.
                Dic.Add(new object[] { Guid.NewGuid(), "delete from crm_WorkServiceImages where FWorkServiceID={0} and FType=1" }, null);
                Dic.Add(new object[] { Guid.NewGuid(), "delete from crm_WorkServiceReq_Entry where FWorkServiceID={0}" }, null);
                // Removes from crm_CustomerTeam the users that this order had added to either
                // customer's team. It reads crm_WorkServiceReq_User, so it is queued before the
                // statement that clears that table.
                Dic.Add(new object[] { Guid.NewGuid(), @"
                declare @ReqCust int,@SerCust int;
                select @ReqCust=FReqCustID,@SerCust=FServiceCustID from crm_WorkServiceReq where FID={0}
                delete from crm_CustomerTeam where FID=@ReqCust and FUserID in(select FUserID from crm_WorkServiceReq_User where FObjectID=@ReqCust and FWorkServiceID={0})
                delete from crm_CustomerTeam where FID=@SerCust and FUserID in(select FUserID from crm_WorkServiceReq_User where FObjectID=@SerCust and FWorkServiceID={0})
                " }, null);
                // Clears every user link of the order, covering both the directors and the service
                // users, because both sets are inserted again below.
                Dic.Add(new object[] { Guid.NewGuid(), "delete from crm_WorkServiceReq_User where FWorkServiceID={0}" }, null);
            }

            // Optional fields follow one pattern: a missing key or an empty string becomes DBNull,
            // and any other value is stored as text. @FID is unused by the insert text but needed
            // by the update.
            SqlParameter[] parameters ={
                    new SqlParameter("@FID",FID),
                    new SqlParameter("@FServiceType",jo["FServiceType"].ToString()),
                    new SqlParameter("@FServiceNo",FServiceNo),
                    new SqlParameter("@FReqCustID",jo["FReqCustID"].ToString()),
                    new SqlParameter("@FSubmit",FSubmit),
                    new SqlParameter("@FHMIBrand",jo["FHMIBrand"]!= null?(jo["FHMIBrand"].ToString()!=""?jo["FHMIBrand"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FHMISupplier",jo["FHMISupplier"]!= null?(jo["FHMISupplier"].ToString()!=""?jo["FHMISupplier"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FPLCBrand",jo["FPLCBrand"]!= null?(jo["FPLCBrand"].ToString()!=""?jo["FPLCBrand"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FPLCSupplier",jo["FPLCSupplier"]!= null?(jo["FPLCSupplier"].ToString()!=""?jo["FPLCSupplier"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FPluralisticBrand",jo["FPluralisticBrand"]!= null?(jo["FPluralisticBrand"].ToString()!=""?jo["FPluralisticBrand"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FpluralisticSupplier",jo["FpluralisticSupplier"]!= null?(jo["FpluralisticSupplier"].ToString()!=""?jo["FpluralisticSupplier"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FProblemDes",jo["FProblemDes"]!= null?(jo["FProblemDes"].ToString()!=""?jo["FProblemDes"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FServiceCustID",jo["FServiceCustID"].ToString()),
                    new SqlParameter("@FServiceCustName",jo["FServiceCustName"]!= null?(jo["FServiceCustName"].ToString()!=""?jo["FServiceCustName"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FContacts",jo["FContacts"]!= null?(jo["FContacts"].ToString()!=""?jo["FContacts"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FDept",jo["FDept"]!= null?(jo["FDept"].ToString()!=""?jo["FDept"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FTelPhonoe",jo["FTelPhonoe"]!= null?(jo["FTelPhonoe"].ToString()!=""?jo["FTelPhonoe"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FDate",jo["FDate"]!= null?(jo["FDate"].ToString()!=""?jo["FDate"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FAddress",jo["FAddress"]!= null?(jo["FAddress"].ToString()!=""?jo["FAddress"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FCompany",jo["FFromCompany"]==null?GetCompany(jo["FServiceCustID"].ToString()):(jo["FFromCompany"].ToString()==""?GetCompany(jo["FServiceCustID"].ToString()):jo["FFromCompany"].ToString())),
                    new SqlParameter("@FFromCompany",jo["FFromCompany"]==null?GetCompany(jo["FServiceCustID"].ToString()):(jo["FFromCompany"].ToString()==""?GetCompany(jo["FServiceCustID"].ToString()):jo["FFromCompany"].ToString())),
                    new SqlParameter("@FPost",jo["FPost"]!= null?(jo["FPost"].ToString()!=""?jo["FPost"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FPlantArea",jo["FPlantArea"]!= null?(jo["FPlantArea"].ToString()!=""?jo["FPlantArea"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FDivision",jo["FDivision"]!= null?(jo["FDivision"].ToString()!=""?jo["FDivision"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                    new SqlParameter("@FProject",jo["FProject"]!= null?(jo["FProject"].ToString()!=""?jo["FProject"].ToString():(object)DBNull.Value):(object)DBNull.Value),
                };

            // Links to the order the users flagged as executive or technical director in an org
            // structure. That structure's FCreateOrgID must match a top-level org (FParentID=0)
            // that is the order's FCompany. Each such user is linked once against the request
            // customer and once against the service customer, and UNION removes duplicate rows.
            string sql2 = @"
            insert into crm_WorkServiceReq_User(FWorkServiceID,FUserID,FObjectID)
            select {0},t1.FID,@FReqCustID from t_User t1
            left join crm_OrgStructureEntry t2 on t1.FID=t2.FUserID and (t2.FExeDirector=1 or t2.FTecDirector=1)
            left join crm_OrgStructure t3 on t3.FID=t2.FID
            inner join crm_OrgStructure t4 on t3.FCreateOrgID=t4.FCreateOrgID and t4.FParentID=0 
            left join crm_WorkServiceReq t5 on t5.FCompany=t4.FID
            where t5.FID={0}
            union
            select {0},t1.FID,@FServiceCustID from t_User t1
            left join crm_OrgStructureEntry t2 on t1.FID=t2.FUserID and (t2.FExeDirector=1 or t2.FTecDirector=1)
            left join crm_OrgStructure t3 on t3.FID=t2.FID
            inner join crm_OrgStructure t4 on t3.FCreateOrgID=t4.FCreateOrgID and t4.FParentID=0 
            left join crm_WorkServiceReq t5 on t5.FCompany=t4.FID
            where t5.FID={0}
            ";
            // The queued statement carries its own parameter objects because the main statement's
            // array is passed separately.
            SqlParameter[] parameters2 ={
                    new SqlParameter("@FReqCustID",jo["FReqCustID"].ToString()),
                    new SqlParameter("@FServiceCustID",jo["FServiceCustID"].ToString()),
                };
            // FCompany is resolved inside the statement by joining on the saved order row, so this
            // must run after the main insert or update.
            Dic.Add(new object[] { Guid.NewGuid(), sql2 }, parameters2);
          
            // A null ImagePaths, an empty string or the literal text "null" all mean no images.
            ImagePaths = ImagePaths==null?"":ImagePaths; 
            // Example: "a.jpg,b.jpg" builds "select {0},1,@Images0" and "union all select
            // {0},1,@Images1", so both rows go in as one insert with FType 1.
            if (ImagePaths.Length > 0 && ImagePaths!="null")
            {
                // The first row starts with select and later rows start with union all select, so
                // the combined text is a single INSERT ... SELECT.
                string strValues="";
                List<SqlParameter> values = new List<SqlParameter>();
                var arrlist = ImagePaths.Split(',');
                for (int i = 0; i < arrlist.Length; i++)
                {
                    if (strValues == "")
                    {
                        strValues = "select {0},1,@Images"+i + Environment.NewLine;
                    }
                    else
                    {
                        strValues = strValues + "union all select {0},1,@Images" + i + Environment.NewLine;
                    }
                    // Each path is bound as a parameter, and the index keeps the names unique
                    // within the one command.
                    values.Add(new SqlParameter("@Images" + i,arrlist[i]));
                }
                // Split always returns at least one element, so strValues is filled whenever this
                // block runs.
                if (strValues!="")
                {
                    string cmdText = "insert into crm_WorkServiceImages(FWorkServiceID,FType,FUrl) "+ strValues;
                    Dic.Add(new object[] { Guid.NewGuid(), cmdText }, values.ToArray());
                }
            }

            //判断是否是产品问题工单
            if (jo["FServiceType"].ToString()=="1")
            {
                // For orders with service type "1", every user in ServiceUser is added to both
                // customers' teams and linked to the order. ServiceUser must not be null here.
                string cmdText = "";
                List<SqlParameter> values = new List<SqlParameter>();
                //1.创建ts用户
                var arrlist = ServiceUser.Split(',');
                for (int i = 0; i < arrlist.Length; i++)
                {
                    // The EXISTS check adds a team member with FPower 0 only when the user is not
                    // already on that team. The Req_User link is inserted regardless, which lets
                    // the edit path later remove exactly these memberships.
                    cmdText = cmdText + @"
                    --申请公司
                    if not EXISTS(select FID from crm_CustomerTeam where FID=@ReqCust and FUserID=@FUserID" + i + @")
                    begin
                    	insert into crm_CustomerTeam(FID,FUserID,FPower) values(@ReqCust,@FUserID" + i + @",0)
                    end 
                    insert into crm_WorkServiceReq_User(FWorkServiceID,FUserID,FObjectID) values({0},@FUserID" + i + @",@ReqCust)
                    --服务公司         
                    if not EXISTS(select FID from crm_CustomerTeam where FID=@SerCust and FUserID=@FUserID" + i + @")
                    begin
                    	insert into crm_CustomerTeam(FID,FUserID,FPower) values(@SerCust,@FUserID" + i + @",0)
                    end   
                    insert into crm_WorkServiceReq_User(FWorkServiceID,FUserID,FObjectID) values({0},@FUserID" + i + @",@SerCust)
                    ";
                    // Example: ServiceUser "5,9" yields @FUserID0=5 and @FUserID1=9, with the SQL
                    // block repeated once per user.
                    values.Add(new SqlParameter("@FUserID" + i, arrlist[i]));
                }
                if (cmdText != "")
                {
                    // @ReqCust and @SerCust are added once after the loop, because every repeated
                    // block shares them.
                    values.Add(new SqlParameter("@ReqCust", jo["FReqCustID"].ToString()));
                    values.Add(new SqlParameter("@SerCust", jo["FServiceCustID"].ToString()));
                    Dic.Add(new object[] { Guid.NewGuid(), cmdText }, values.ToArray());
                }
            }

           
            // Collects the product notes so they can go through the text check together with the
            // header fields.
            string productNote = "";
            // ProductData must not be null, because Length is read before the "null" text check.
            // When it is present it must be a JSON array of objects.
            if (ProductData.Length!=0 && ProductData!= "null")
            {                
                string strValues = "";
                List<SqlParameter> values = new List<SqlParameter>();
                // Each element's seq, id, name, type, number, model and note map to one
                // crm_WorkServiceReq_Entry row, with missing or empty values stored as DBNull.
                JArray ja = (JArray)JsonConvert.DeserializeObject(ProductData);
                for (int i = 0; i < ja.Count; i++)
                {
                    if (strValues == "")
                    {
                        strValues = "select {0},@seq" + i + ",@FGoodsId" + i + ",@FGoodsName" + i + ",@FGoodsType" + i + ",@FGoodsNumber" + i + ",@FGoodsModel" + i + ",@FNotes"+i + Environment.NewLine;
                    }
                    else
                    {
                        strValues += "union all select {0},@seq" + i + ",@FGoodsId" + i + ",@FGoodsName" + i + ",@FGoodsType" + i + ",@FGoodsNumber" + i + ",@FGoodsModel" + i + ",@FNotes"+ i + Environment.NewLine;
                    }
                    values.Add(new SqlParameter("@seq" + i, ja[i]["seq"] != null ? (ja[i]["seq"].ToString() != "" ? ja[i]["seq"].ToString() : (object)DBNull.Value) : (object)DBNull.Value));
                    values.Add(new SqlParameter("@FGoodsId" + i, ja[i]["id"] != null ? (ja[i]["id"].ToString() != "" ? ja[i]["id"].ToString() : (object)DBNull.Value) : (object)DBNull.Value));
                    values.Add(new SqlParameter("@FGoodsName" + i, ja[i]["name"] != null ? (ja[i]["name"].ToString() != "" ? ja[i]["name"].ToString() : (object)DBNull.Value) : (object)DBNull.Value));
                    values.Add(new SqlParameter("@FGoodsType" + i, ja[i]["type"] != null ? (ja[i]["type"].ToString() != "" ? ja[i]["type"].ToString() : (object)DBNull.Value) : (object)DBNull.Value));
                    values.Add(new SqlParameter("@FGoodsNumber" + i, ja[i]["number"] != null ? (ja[i]["number"].ToString() != "" ? ja[i]["number"].ToString() : (object)DBNull.Value) : (object)DBNull.Value));
                    // Only the model value is trimmed before it is stored.
                    values.Add(new SqlParameter("@FGoodsModel" + i, ja[i]["model"] != null ? (ja[i]["model"].ToString() != "" ? ja[i]["model"].ToString().Trim() : (object)DBNull.Value) : (object)DBNull.Value));
                    values.Add(new SqlParameter("@FNotes" + i, ja[i]["note"] != null ? (ja[i]["note"].ToString() != "" ? ja[i]["note"].ToString() : (object)DBNull.Value) : (object)DBNull.Value));
                    // A missing note adds nothing, so productNote stays empty when no item has a
                    // note.
                    productNote += ja[i]["note"] == null ? "" : ja[i]["note"].ToString();
                }

                if (strValues!="")
                {
                    // All product rows go in as one insert built from the UNION ALL select list,
                    // the same way as the images.
                    string cmdText = "insert into crm_WorkServiceReq_Entry(FWorkServiceID,FSeq,FGoodsId,FGoodsName,FGoodsType,FGoodsNumber,FGoodsModel,FNotes) " + strValues;
                    Dic.Add(new object[] { Guid.NewGuid(), cmdText }, values.ToArray());
                }
            }
            
            // Joins the free-text header fields into one string so a single TextSecCheck call
            // covers them. A missing field counts as empty.
            string str = (
                (jo["FHMIBrand"] == null ? "" : jo["FHMIBrand"].ToString())+
                (jo["FHMIBrand"] == null ? "" : jo["FHMIBrand"].ToString())+
                (jo["FHMISupplier"] == null ? "" : jo["FHMISupplier"].ToString())+
                (jo["FPLCBrand"] == null ? "" : jo["FPLCBrand"].ToString())+
                (jo["FPLCSupplier"] == null ? "" : jo["FPLCSupplier"].ToString())+
                (jo["FPluralisticBrand"] == null ? "" : jo["FPluralisticBrand"].ToString())+
                (jo["FpluralisticSupplier"] == null ? "" : jo["FpluralisticSupplier"].ToString())+
                (jo["FProblemDes"] == null ? "" : jo["FProblemDes"].ToString())+
                (jo["FServiceCustName"] == null ? "" : jo["FServiceCustName"].ToString())+
                (jo["FContacts"] == null ? "" : jo["FContacts"].ToString())+
                (jo["FDept"] == null ? "" : jo["FDept"].ToString())+
                (jo["FTelPhonoe"] == null ? "" : jo["FTelPhonoe"].ToString())+
                (jo["FAddress"] == null ? "" : jo["FAddress"].ToString())
                );
            // The text checks run before anything is saved, so a rejected text returns its Result
            // and no statement runs.
            ApiResult res = TextSecCheck(str);
            if (res.Code != "ok")
            {
                return res.Result.ToString();
            }
            // Notes are checked only if they contain non-whitespace text, which avoids a second
            // call when there are no notes.
            if (productNote.Trim() != "")
            {
                res = TextSecCheck(productNote);
                if (res.Code != "ok")
                {
                    return res.Result.ToString();
                }
            }
            // Runs the main statement together with every queued dependent statement, and returns
            // the work order id or another value from ActionSaveData.
            object result = sqlHelper.ActionSaveData(sql, parameters, Dic);
            // A result that is not a positive integer skips the operation log, because the
            // conversion either fails or gives zero or less. The exception is swallowed and the
            // raw result is still returned.
            try
            {
                if (Convert.ToInt32(result)>0)
                {
                    // The log entry records the returned id and whether this was an edit or a
                    // creation.
                    OperationLog(63, result.ToString(), FUserID, SubmitType== "edit"?"修改":"新增");
                }
            }
            catch (Exception)
            {
            }
            
            // The caller receives the order id as a string on success, or whatever other value
            // ActionSaveData returned.
            return result.ToString();
        }

        /// <summary>
        /// 查询客户的归属公司
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string GetCompany(string FID)
        {
            // The customer's FCompanyID supplies the order's company when the submitted
            // FFromCompany is missing or empty.
            string strSql = "select FCompanyID from crm_Customer where FID=@FID";
            // If the ExecuteScalar result is null, ToString throws here, so the customer row must
            // exist.
            return sqlHelper.ExecuteScalar(strSql, new SqlParameter[] { new SqlParameter("@FID", FID) }).ToString();
        }
        /// <summary>
        /// 删除服务工单(当服务工单为提交状态操作是才有效)
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string RemoveWorkServer(int FUserID,string FID)
        {
            // The check order is permission first, then id list format, then status, and any
            // failure is returned as a message.
            string Actiontype = IsHave_WorkServer_BtnJurisdiction(FUserID, "删除");
            if (Actiontype != "OK")
            {
                return Actiontype;
            }
            // FID may hold several comma-separated ids. Below it is placed directly inside the IN
            // (...) lists, so it must pass IsIdList first.
            if (!IsIdList(FID))
            {
                return "参数错误";
            }
            // Deletion is allowed only while every order is in status 1 or 3. A list with a comma
            // gets a message saying that some order has the wrong status.
            if (!GetWorkServerStatic(FID, "1 or FServiceStatus=3"))
            {
                if (FID.IndexOf(',')!=-1)
                {
                    return "含有非提交状态工单";
                }
                return "只能删除提交状态的工单";
            }

            // The log entry is written before the delete and withdrawn below if the transaction
            // does not return "OK".
            OperationLog(63, FID, FUserID, "删除");

            Dictionary<Object[], SqlParameter[]> Dic = new Dictionary<Object[], SqlParameter[]>();
            // Child tables are deleted before crm_WorkServiceReq. Plan entries go before plans
            // because their FPlanID is matched through crm_WorkServicePlan.FEntryID.
            string sql = "delete from crm_WorkServiceImages where FWorkServiceID in(" + FID + ")";
            Dic.Add(new object[] { Guid.NewGuid(), sql}, null);
            sql = "delete from crm_WorkServicePlan_Entry where FPlanID in(select FEntryID from crm_WorkServicePlan where FWorkServiceID in(" + FID + "))";
            Dic.Add(new object[] { Guid.NewGuid(), sql }, null);
            sql = "delete from crm_WorkServicePlan where FWorkServiceID in(" + FID + ")";
            Dic.Add(new object[] { Guid.NewGuid(), sql }, null);
            sql = "delete from crm_WorkServiceDispatch where FWorkServiceID in(" + FID + ")";
            Dic.Add(new object[] { Guid.NewGuid(), sql }, null);
            sql = "delete from crm_WorkServiceReq_Entry where FWorkServiceID in(" + FID + ")";
            Dic.Add(new object[] { Guid.NewGuid(), sql }, null);
            sql = "delete from crm_WorkServiceReq_User where FWorkServiceID in(" + FID + ")";
            Dic.Add(new object[] { Guid.NewGuid(), sql }, null);
            sql = "delete from crm_WorkServiceReq where FID in("+ FID + ")";
            Dic.Add(new object[] { Guid.NewGuid(), sql }, null);

            // ExecuteSqlTranParas runs the queued deletes as one call. Its "OK" text is the
            // success value passed back to the caller.
            string sResult = sqlHelper.ExecuteSqlTranParas(Dic);
            if (sResult != "OK")
            {
                // DeleteOperationLog is called with the same arguments as OperationLog, so the
                // earlier log entry is matched and removed.
                DeleteOperationLog(63, FID, FUserID, "删除");
            }
            return sResult;
        }
        /// <summary>
        /// 工单结单。只有工程完工才能结单
        /// </summary>
        /// <param name="FID"></param>
        /// <returns></returns>
        public string StatementWorkServer(int FUserID,string FID)
        {
            // Closing needs the close permission and a valid id list before the status is checked.
            string Actiontype = IsHave_WorkServer_BtnJurisdiction(FUserID, "结单");
            if (Actiontype != "OK")
            {
                return Actiontype;
            }
            // FID goes into the IN list below as text, so it must pass IsIdList.
            if (!IsIdList(FID))
            {
                return "参数错误";
            }

            // Only orders in status 4 or 5 can be closed, which are the two last statuses
            // SureWorkServer can set.
            if (!GetWorkServerStatic(FID, "4 or FServiceStatus=5"))
            {
                return "服务工单状态已更新，无法进行修改";
            }
            // Sets status 9 and stamps the close date from the server clock as text, using
            // DateTime.ToString in the current culture.
            string sql = @"
            update crm_WorkServiceReq set FServiceStatus=9,FStatementDate='"+DateTime.Now.ToString()+"' where FID in ("+FID+@")
            ";
            try
            {
                // Any affected row counts as success, so with several ids a partial match still
                // returns "OK". One log entry covers the whole id list.
                if (sqlHelper.ExecuteNonQuery(sql, CommandType.Text) > 0)
                {
                    OperationLog(63, FID, FUserID, "结单");
                    return "OK";
                }
                return "操作失败";
            }
            catch (Exception ex)
            {
                // A database exception is returned as its message instead of being thrown.
                return ex.Message;
            }
        }

        /// <summary>
        /// 服务工单用于：ts确认、区域经理确认、技术负责人确认、产品技术人员确认
        /// </summary>
        /// <param name="FUserID"></param>
        /// <param name="FID"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        public string SureWorkServer(int FUserID,int FID,string Type)
        {
            // Type is used as the permission name and also selects the target status.
            string Actiontype = IsHave_WorkServer_BtnJurisdiction(FUserID, Type);
            if (Actiontype != "OK")
            {
                return Actiontype;
            }

            // "ts确认" sets 2, "区域主管确认" sets 3, "技术负责人确认" sets 4, and any other Type sets 5.
            string Status = Type=="ts确认"?"2":(Type == "区域主管确认" ? "3": (Type == "技术负责人确认" ? "4" : "5"));
            // The order must be in the status just before the target: 1 for 2, 2 for 3 and 3 for
            // 4. Target 5 also requires 3, so that step can run in place of status 4.
            if (!GetWorkServerStatic(FID.ToString(), Status!="5" ? (Convert.ToInt32(Status) - 1).ToString() :"3"))
            {
                return "服务工单状态已更新，无法进行修改";
            }

            // FID is an int, so its text in the statement is a plain number, and Status is one of
            // the four literal values above.
            string sql = @"
            update crm_WorkServiceReq set FServiceStatus="+ Status + @" where FID="+FID;
            try
            {
                // The log entry uses Type as the action name, so each confirmation step is
                // recorded separately.
                if (sqlHelper.ExecuteNonQuery(sql, CommandType.Text) > 0)
                {
                    OperationLog(63, FID.ToString(), FUserID, Type);
                    return "OK";
                }
                return "操作失败";
            }
            catch (Exception ex)
            {
                // Database errors come back as the exception message, like the other status
                // changes here.
                return ex.Message;
            }            
        }
    }
}
