/*
 * Builds the SQL text and the matching SqlParameter arrays for saving three CRM record kinds:
 * customers, customer contacts and sales leads. The kind is chosen by comparing a bill id with
 * EnumBillKey values. Sql returns either an insert that ends in SELECT SCOPE_IDENTITY() or an
 * update that ends by selecting the given id, so both shapes yield the record key as their first
 * result. Parameter reads a client-posted JObject and turns each field into a parameter, mapping
 * missing or empty optional fields to DBNull. A caller pairs the two by passing the same bill id,
 * and the array must supply every @name the chosen statement uses.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using DorveLio.Module;

namespace DorveLio.BLL
{
    /// <summary>
    /// Holds two static builders and no fields, so nothing is shared between calls and they can be
    /// made in any order; the only side effect is Parameter rewriting cat_PCC in the passed JObject
    /// for contacts.
    /// </summary>
    public class BLL_CRMAssist
    {
        /// <summary>
        /// sql
        /// </summary>
        public static string Sql(int FBillID, string _action,
                                       int FID)
        {
            // Stays empty when FBillID matches none of the three kinds, so an unknown kind yields
            // "" rather than an exception and callers must check for it.
            string sql = "";
            // Kinds are matched on the enum's integer value; passing (int)EnumBillKey.CRM_SaleLead
            // skips the first two branches and lands in the last one.
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                #region 客户管理
                // Only the exact literal "新增" picks the insert. Any other action, including null
                // or a misspelling, falls through to the update, so an unexpected action string
                // edits row FID instead of adding one.
                if (_action == "新增") //新增
                {
                    // New customers get fixed values: FGetStatus 1, FGetTime and FBillerDate set
                    // to the server's current time, and FBusinessOpportunityID 0 whatever
                    // @FBusinessOpportunityID holds. SCOPE_IDENTITY() returns the identity created
                    // in this scope, so identities made by triggers on other tables do not leak
                    // into the result.
                    sql = @"insert into crm_Customer(FRelationStatus,FGetStatus,FGetTime,FType,FToDeptID,FDeptID,FCompanyID,FNumber,FName,FBillerID,FBillerDate,FToUser,FUsageLevel,FTrade,FForm,FNote,FMobilePhone,FPhone,FFax,FEmail,FWebsite,FAddress,FProvince,FCity,FCounty,FToSeaID,FIsDeal,FLatitude,FLongitude,FMapLocation,FAgentLevel,FMainProducts,FAgentBrand,FMarketAc,FHMI,FPLC,FVFD,FIsExact,FDealerReferences,FBusinessOpportunityID,FStepping,FDriver,FSensor,FAnnualUsageJson) 
                    values(@FRelationStatus,1,GETDATE(),@FType,@FToDeptID,@FDeptID,@FCompanyID,@FNumber,@FName,@FBillerID,getdate(),@FToUser,@FUsageLevel,@FTrade,@FForm,@FNote,@FMobilePhone,@FPhone,@FFax,@FEmail,@FWebsite,@FAddress,@FProvince,@FCity,@FCounty,@FToSeaID,@FIsDeal,@FLatitude,@FLongitude,@FMapLocation,@FAgentLevel,@FMainProducts,@FAgentBrand,@FMarketAc,@FHMI,@FPLC,@FVFD,@FIsExact,@FDealerReferences,0,@FStepping,@FDriver,@FSensor,@FAnnualUsageJson);
                    SELECT SCOPE_IDENTITY();
                    ";
                }
                else  //修改
                {
                    // FID is an int, so concatenation renders it as a plain number: FID 42 gives
                    // "where FID=42" followed by "select 42". The trailing select lets the caller
                    // read the key back the same way as after an insert. Creation-only columns
                    // (FGetStatus, FGetTime, FBillerID, FBillerDate, FToUser) are left untouched,
                    // while FModifierID and FModifierDate are stamped.
                    sql = @"update crm_Customer set FIsExact=@FIsExact,FRelationStatus=@FRelationStatus,FType=@FType,FToDeptID=@FToDeptID,FDeptID=@FDeptID,FCompanyID=@FCompanyID,FNumber=@FNumber,FName=@FName,FModifierID=@FModifierID,FModifierDate=getdate(),FUsageLevel=@FUsageLevel,
                    FTrade=@FTrade,FForm=@FForm,FNote=@FNote,FMobilePhone=@FMobilePhone,FPhone=@FPhone,FFax=@FFax,FEmail=@FEmail,FWebsite=@FWebsite,FAddress=@FAddress,FProvince=@FProvince,FCity=@FCity,FCounty=@FCounty,FToSeaID=@FToSeaID,
                    FIsDeal=@FIsDeal,FLatitude=@FLatitude,FLongitude=@FLongitude,FMapLocation=@FMapLocation,FAgentLevel=@FAgentLevel,FMainProducts=@FMainProducts,FAgentBrand=@FAgentBrand,FMarketAc=@FMarketAc,FHMI=@FHMI,FPLC=@FPLC,FVFD=@FVFD,
                    FDealerReferences=@FDealerReferences,FBusinessOpportunityID=@FBusinessOpportunityID,FBusinessOpportunityContactID=@FBusinessOpportunityContactID,FStepping=@FStepping,FDriver=@FDriver,FSensor=@FSensor,FAnnualUsageJson=@FAnnualUsageJson 
                    where FID=" + FID + @"
                    select " + FID + @"
                    ";
                }

                #endregion
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustContact)
            {

                #region 客户联系人

                // Same action rule as for customers: only "新增" inserts, and every other value
                // updates.
                if (_action == "新增") //新增
                {
                    sql = @"insert into crm_CustContact(FGetTime,FToDeptID,FDeptID,FCompanyID,FID,FName,FSex,FAuxiliaryDeptID,/*FAuxiliaryPostID,FDeptName,*/FPost,FNote,FMobilePhone,FPhone,FEmail,FProvince,FCity,FCounty,FAddress,FPostalCode,FToUser,FBillerID,FBillerDate,FSaleForm,FPlantArea,FDivision) values 
                    (GETDATE(),@FToDeptID,@FDeptID,@FCompanyID,@Customer,@FName,(select FID from t_Sex where FName=@Sex),@AuxiliaryDept,/*@AuxiliaryPost,@DeptName,*/@Post,@Node,@Mobile,@Phone,@Email,@Province,@City,@County,@Address,@PostalCode,@UserID,@UserID,getdate(),@FSaleForm,@FPlantArea,@FDivision);
                    SELECT SCOPE_IDENTITY();
                    ";
                }
                else  //修改
                {
                    // Rows are found by FEntryID, the contact's own key: FID 7 gives "where
                    // FEntryID=7" and "select 7". Setting FID=@Customer means an edit can move the
                    // contact to another customer. FModifierID takes @UserID, and the biller
                    // columns and FGetTime keep their original values.
                    sql = @"update crm_CustContact set FToDeptID=@FToDeptID,FDeptID=@FDeptID,FCompanyID=@FCompanyID,FID=@Customer,FName=@FName,FSex=(select FID from t_Sex where FName=@Sex),FAuxiliaryDeptID=@AuxiliaryDept,/*FAuxiliaryPostID=@AuxiliaryPost,FDeptName=@DeptName,*/FPost=@Post,FNote=@Node,FMobilePhone=@Mobile,FPhone=@Phone,FEmail=@Email,FSaleForm=@FSaleForm,FPlantArea=@FPlantArea,FDivision=@FDivision,
                    FProvince=@Province,FCity=@City,FCounty=@County,FAddress=@Address,FPostalCode=@PostalCode,FModifierID=@UserID,FModifierDate=getdate() where FEntryID=" + FID + @"
                    select " + FID + @"
                    ";
                }

                #endregion

            }
            else if (FBillID == (int)EnumBillKey.CRM_SaleLead)
            {
                #region 销售线索
                // Same action rule: only "新增" inserts.
                if (_action == "新增") //新增
                {
                    // Unlike the contact table, FSex here takes @Sex directly with no t_Sex
                    // lookup, and @Sea feeds FToSeaID. As with customers, FGetStatus starts at 1,
                    // and @UserID fills both FToUser and FBillerID.
                    sql = @"insert into crm_SaleLead(FGetStatus,FGetTime,FToDeptID,FDeptID,FCompanyID,FNumber,FName,FSex,FCompanyName,FAuxiliaryDeptID,/*FAuxiliaryPostID,FDeptName,*/FPost,FEquipment,FUseBrand,FUseModel,FToSeaID,FForm,FNote,FMobilePhone,FPhone,FEmail,FAddress,FPostalCode,FWebSite,FToUser,FBillerID,FBillerDate,FIndustry) values
                    (1,GETDATE(),@FToDeptID,@FDeptID,@FCompanyID,@Number,@Name,@Sex,@CompanyName,@AuxiliaryDept,/*@AuxiliaryPost,@DeptName,*/@Post,@Equipment,@UseBrand,@UseModel,@Sea,@Form,@Note,@Mobile,@Phone,@Email,@Address,@Postal,@Url,@UserID,@UserID,getdate(),@FIndustry);
                    SELECT SCOPE_IDENTITY();
                    ";
                }
                else  //修改
                {
                    // Matched on FID inlined as a number and echoed by the trailing select, as in
                    // the customer update. FModifierID takes @UserID.
                    sql = @"update crm_SaleLead set FToDeptID=@FToDeptID,FDeptID=@FDeptID,FCompanyID=@FCompanyID,FNumber=@Number,FName=@Name,FSex=@Sex,FCompanyName=@CompanyName,FAuxiliaryDeptID=@AuxiliaryDept,/*FAuxiliaryPostID=@AuxiliaryPost,FDeptName=@DeptName,*/FPost=@Post,FEquipment=@Equipment,FUseBrand=@UseBrand,
                    FUseModel=@UseModel,FToSeaID=@Sea,FForm=@Form,FNote=@Note,FMobilePhone=@Mobile,FPhone=@Phone,FEmail=@Email,FAddress=@Address,FPostalCode=@Postal,FWebSite=@Url,FModifierID=@UserID,FModifierDate=getdate(),FIndustry=@FIndustry   
                    where FID=" + FID + @"
                    select " + FID + @"
                    ";
                }
                #endregion
            }
            // FID is already inlined at this point, so the statement needs only the parameters
            // that Parameter builds for the same bill id.
            return sql;
        }

        /// <summary>
        /// Builds parameters for the same three kinds as Sql and returns null for any other
        /// FBillID. Keys read without a null check must be present: indexing a JObject with a
        /// missing key gives null, and ToString on it then throws NullReferenceException. Numeric
        /// keys go through Convert.ToInt32, which throws FormatException on empty or non-numeric
        /// text.
        /// </summary>
        public static SqlParameter[] Parameter(int FBillID, int FUserID,Newtonsoft.Json.Linq.JObject json)
        {
            if (FBillID == (int)EnumBillKey.CRM_Customer)
            {
                #region 客户管理
                // One array serves both the customer insert and the update, so it carries the
                // names of both statements. The insert leaves @FModifierID and
                // @FBusinessOpportunityContactID unused, and the update leaves @FBillerID and
                // @FToUser unused. Optional fields turn a missing key or "" into DBNull.Value and
                // anything else into its text. IsExact goes through int then bool, so "0" gives
                // false and "1" gives true. cat_PCC needs at least three comma-separated parts:
                // "A,B,C" gives province A, city B and county C, and fewer parts throw
                // IndexOutOfRangeException. lat, lng, MapPalce and DealerReferences are checked
                // only for "", so those keys must exist.
                SqlParameter[] _pra = {
                   new SqlParameter("@FType", Convert.ToInt32(json["custtype"].ToString())),                                  
                   new SqlParameter("@FDeptID", Convert.ToInt32(json["FDeptVal"].ToString())),
                                  new SqlParameter("@FToDeptID", Convert.ToInt32(json["FToDeptVal"].ToString())),
                                  new SqlParameter("@FCompanyID", Convert.ToInt32(json["companyid"].ToString())),
                                  new SqlParameter("@FNumber", json["number"].ToString()),
                                  new SqlParameter("@FName", json["name"].ToString()),
                                  new SqlParameter("@FBillerID", FUserID),
                                  new SqlParameter("@FModifierID", FUserID),
                                  new SqlParameter("@FToUser", FUserID),
                                  new SqlParameter("@FUsageLevel", json["UsageLevel"]!=null && json["UsageLevel"].ToString()!="" ?(object)json["UsageLevel"].ToString():DBNull.Value),
                                  new SqlParameter("@FIsExact", Convert.ToBoolean(Convert.ToInt32(json["IsExact"].ToString()))),
                                  new SqlParameter("@FRelationStatus", json["Relation"]!=null && json["Relation"].ToString()!="" ?(object)json["Relation"].ToString():DBNull.Value),
                                  new SqlParameter("@FTrade", json["Trade"]!=null && json["Trade"].ToString()!="" ?(object)json["Trade"].ToString():DBNull.Value),
                                  new SqlParameter("@FMarketAc", json["tag_ids1"]!=null && json["tag_ids1"].ToString()!="" ?(object)json["tag_ids1"].ToString():DBNull.Value),
                                  new SqlParameter("@FHMI", json["tag_HMI"]!=null&& json["tag_HMI"].ToString()!="" ?(object)json["tag_HMI"].ToString():DBNull.Value),
                                  new SqlParameter("@FPLC", json["tag_PLC"]!=null &&json["tag_PLC"].ToString()!="" ?(object)json["tag_PLC"].ToString():DBNull.Value),
                                  new SqlParameter("@FVFD", json["tag_VFD"]!=null  && json["tag_VFD"].ToString()!="" ?(object)json["tag_VFD"].ToString():DBNull.Value),
                                  new SqlParameter("@FForm", json["tag_Form"]!=null && json["tag_Form"].ToString()!="" ?(object)json["tag_Form"].ToString():DBNull.Value),
                                  //判断经销商
                                          new SqlParameter("@FAgentBrand", json["AgentBrand"]!=null && json["AgentBrand"].ToString()!="" ?(object)json["AgentBrand"].ToString():DBNull.Value),
                                  new SqlParameter("@FAgentLevel", json["AgentLevel"]!=null && json["AgentLevel"].ToString()!="" ?(object)json["AgentLevel"].ToString():DBNull.Value),
                                  new SqlParameter("@FMainProducts", json["MainProducts"]!=null && json["MainProducts"].ToString()!="" ?(object)json["MainProducts"].ToString():DBNull.Value),
                                  new SqlParameter("@FNote", json["node"]!=null && json["node"].ToString()!="" ?(object)json["node"].ToString():DBNull.Value),
                                  new SqlParameter("@FMobilePhone", json["mobile"]!=null && json["mobile"].ToString()!="" ?(object)json["mobile"].ToString():DBNull.Value),
                                  new SqlParameter("@FPhone", json["phone"]!=null && json["phone"].ToString()!="" ?(object)json["phone"].ToString():DBNull.Value),
                                  new SqlParameter("@FFax", json["fax"]!=null && json["fax"].ToString()!="" ?(object)json["fax"].ToString():DBNull.Value),
                                  new SqlParameter("@FEmail", json["email"]!=null && json["email"].ToString()!="" ?(object)json["email"].ToString():DBNull.Value),
                                  new SqlParameter("@FWebsite", json["url"]!=null && json["url"].ToString()!="" ?(object)json["url"].ToString():DBNull.Value),
                                  new SqlParameter("@FAddress", json["address"]!=null && json["address"].ToString()!="" ?(object)json["address"].ToString():DBNull.Value),
                                  new SqlParameter("@FProvince", json["cat_PCC"].ToString().Split(',')[0]),
                                  new SqlParameter("@FCity", json["cat_PCC"].ToString().Split(',')[1]),
                                  new SqlParameter("@FCounty", json["cat_PCC"].ToString().Split(',')[2]),
                                  new SqlParameter("@FToSeaID", Convert.ToInt32(json["Sea"].ToString())),
                                  new SqlParameter("@FIsDeal",Convert.ToInt32(json["IsDeal"].ToString())),
                                  new SqlParameter("@FLatitude",json["lat"].ToString()!=""?json["lat"].ToString():(object)DBNull.Value),
                                  new SqlParameter("@FLongitude",json["lng"].ToString()!=""?json["lng"].ToString():(object)DBNull.Value),
                                  new SqlParameter("@FMapLocation",json["MapPalce"].ToString()!=""?json["MapPalce"].ToString():(object)DBNull.Value),
                                  new SqlParameter("@FDealerReferences",json["DealerReferences"].ToString()!=""?json["DealerReferences"].ToString():(object)DBNull.Value),
                                  new SqlParameter("@FBusinessOpportunityID", json["BusinessOpportunityID"]!=null && json["BusinessOpportunityID"].ToString()!="" ?(object)json["BusinessOpportunityID"].ToString():DBNull.Value),
                                  new SqlParameter("@FBusinessOpportunityContactID", json["BusinessOpportunityContactID"]!=null && json["BusinessOpportunityContactID"].ToString()!="" ?(object)json["BusinessOpportunityContactID"].ToString():DBNull.Value),
                                  new SqlParameter("@FStepping", json["tag_Stepping"]!=null&& json["tag_Stepping"].ToString()!="" ?(object)json["tag_Stepping"].ToString():DBNull.Value),
                                  new SqlParameter("@FDriver", json["tag_Driver"]!=null&& json["tag_Driver"].ToString()!="" ?(object)json["tag_Driver"].ToString():DBNull.Value),
                                  new SqlParameter("@FSensor", json["tag_Sensor"]!=null&& json["tag_Sensor"].ToString()!="" ?(object)json["tag_Sensor"].ToString():DBNull.Value),
                                  new SqlParameter("@FAnnualUsageJson", json["FAnnualUsageJson"]!=null&& json["FAnnualUsageJson"].ToString()!="" ?(object)json["FAnnualUsageJson"].ToString():DBNull.Value)
                              };
                return _pra;
                #endregion
            }
            else if (FBillID == (int)EnumBillKey.CRM_CustContact)
            {
                #region 客户联系人

                // Without an IsChange key, the lower-case form keys are read. If the key is
                // present with any value, the second branch reads F-prefixed keys shaped like
                // sales lead columns and passes the lead's FID as @FSaleLeadID.
                if (json["IsChange"] == null)
                {
                    // Short region strings are normalised before indexing: "A,B" has two parts, so
                    // it is replaced and all three parts become DBNull, dropping A as well. The
                    // replacement is written back into the caller's JObject, so the caller sees
                    // "null,null,null" afterwards. A missing cat_PCC key throws here.
                    if (json["cat_PCC"].ToString().Split(',').Length < 3)
                    {
                        // The text "null" is what the Province, City and County parameters below
                        // compare against to emit DBNull.
                        json["cat_PCC"] = "null,null,null";
                    }
                    // Each region part equal to the text "null" becomes DBNull, so "A,null,null"
                    // stores province A only. Only the first three parts are used, and any extra
                    // parts are ignored. Unlike the customer branch, @FName may be DBNull here,
                    // and so may @Customer.
                    SqlParameter[] _pra = {
                                  new SqlParameter("@FDeptID", Convert.ToInt32(json["FDeptVal"].ToString())),
                                  new SqlParameter("@FToDeptID", Convert.ToInt32(json["FToDeptVal"].ToString())),
                                  new SqlParameter("@FCompanyID", Convert.ToInt32(json["companyid"].ToString())),
                                  new SqlParameter("@Customer", json["customer"] != null && json["customer"].ToString() != "" ? (object)json["customer"].ToString() : DBNull.Value),
                                  new SqlParameter("@FName", json["name"] != null && json["name"].ToString() != "" ? (object)json["name"].ToString() : DBNull.Value),
                                  new SqlParameter("@Sex", json["sex"] != null && json["sex"].ToString() != "" ? (object)json["sex"].ToString() : DBNull.Value),
                                  new SqlParameter("@AuxiliaryDept", json["AuxiliaryDept"] != null && json["AuxiliaryDept"].ToString() != "" ? (object)json["AuxiliaryDept"].ToString() : DBNull.Value),
                                  new SqlParameter("@Node", json["node"] != null && json["node"].ToString() != "" ? (object)json["node"].ToString() : DBNull.Value),
                                  new SqlParameter("@Mobile", json["mobile"] != null && json["mobile"].ToString() != "" ? (object)json["mobile"].ToString() : DBNull.Value),
                                  new SqlParameter("@Phone", json["phone"] != null && json["phone"].ToString() != "" ? (object)json["phone"].ToString() : DBNull.Value),
                                  new SqlParameter("@Email", json["email"] != null && json["email"].ToString() != "" ? (object)json["email"].ToString() : DBNull.Value),
                                  new SqlParameter("@Province", json["cat_PCC"].ToString().Split(',')[0]!="null" ? (object)json["cat_PCC"].ToString().Split(',')[0] : DBNull.Value),
                                  new SqlParameter("@City", json["cat_PCC"].ToString().Split(',')[1]!="null" ? (object)json["cat_PCC"].ToString().Split(',')[1] : DBNull.Value),
                                  new SqlParameter("@County", json["cat_PCC"].ToString().Split(',')[2]!="null" ? (object)json["cat_PCC"].ToString().Split(',')[2] : DBNull.Value),
                                  new SqlParameter("@Address", json["address"] != null && json["address"].ToString() != "" ? (object)json["address"].ToString() : DBNull.Value),
                                  new SqlParameter("@PostalCode", json["Postal"] != null && json["Postal"].ToString() != "" ? (object)json["Postal"].ToString() : DBNull.Value),
                                  new SqlParameter("@UserID", FUserID),
                                  new SqlParameter("@Post", json["post"] != null && json["post"].ToString() != "" ? (object)json["post"].ToString() : DBNull.Value),
                                 new SqlParameter("@FSaleForm", json["SaleForm"]!=null&& json["SaleForm"].ToString()!="" ?(object)json["SaleForm"].ToString():DBNull.Value),
                                 new SqlParameter("@FPlantArea", json["PlantArea"]!=null&& json["PlantArea"].ToString()!="" ?(object)json["PlantArea"].ToString():DBNull.Value),
                                 new SqlParameter("@FDivision", json["Division"]!=null&& json["Division"].ToString()!="" ?(object)json["Division"].ToString():DBNull.Value)
                              };
                    return _pra;
                }
                else
                {
                    // FName is required and is also wrapped by literal text to form the note.
                    // @UserID comes from FToUserID as a string, while the current user goes to
                    // @FBillerID. @FSaleForm reads the lead's FForm, and @FSaleLeadID takes its
                    // FID. This array holds no @Customer, @Province, @City or @County entries.
                    SqlParameter[] _pra = {                                  
                                  new SqlParameter("@FDeptID",Convert.ToInt32(json["FDeptID"].ToString())),
                                  new SqlParameter("@FToDeptID", Convert.ToInt32(json["FToDeptID"].ToString())),
                                  new SqlParameter("@FCompanyID", Convert.ToInt32(json["FCompanyID"].ToString())),
                                  new SqlParameter("@FName", json["FName"].ToString()),
                                  new SqlParameter("@Sex", json["FSex"]!=null && json["FSex"].ToString()!="" ? (object)json["FSex"].ToString() : DBNull.Value),
                                  new SqlParameter("@AuxiliaryDept", json["FAuxiliaryDeptID"]!=null && json["FAuxiliaryDeptID"].ToString()!="" ? (object)json["FAuxiliaryDeptID"].ToString() : DBNull.Value),                                
                                  new SqlParameter("@Node", "销售线索【"+json["FName"].ToString()+"】转换"),
                                  new SqlParameter("@Mobile", json["FMobilePhone"]!=null && json["FMobilePhone"].ToString()!="" ? (object)json["FMobilePhone"].ToString() : DBNull.Value),
                                  new SqlParameter("@Phone", json["FPhone"]!=null && json["FPhone"].ToString()!="" ? (object)json["FPhone"].ToString() :DBNull.Value),
                                  new SqlParameter("@Email", json["FEmail"]!=null && json["FEmail"].ToString()!="" ? (object)json["FEmail"].ToString() : DBNull.Value),
                                  new SqlParameter("@Address", json["FAddress"]!=null && json["FAddress"].ToString()!="" ? (object)json["FAddress"].ToString() : DBNull.Value),
                                  new SqlParameter("@PostalCode", json["FPostalCode"]!=null && json["FPostalCode"].ToString()!="" ? (object)json["FPostalCode"].ToString() : DBNull.Value),
                                  new SqlParameter("@UserID", json["FToUserID"].ToString()),
                                  new SqlParameter("@FBillerID", FUserID),
                                  new SqlParameter("@Post", json["FPost"]!=null && json["FPost"].ToString()!="" ? (object)json["FPost"].ToString() : DBNull.Value),
                                 new SqlParameter("@FSaleForm", json["FForm"]!=null&& json["FForm"].ToString()!="" ?(object)json["FForm"].ToString():DBNull.Value),
                                 new SqlParameter("@FPlantArea", json["FPlantArea"]!=null&& json["FPlantArea"].ToString()!="" ?(object)json["FPlantArea"].ToString():DBNull.Value),
                                 new SqlParameter("@FDivision", json["FDivision"]!=null&& json["FDivision"].ToString()!="" ?(object)json["FDivision"].ToString():DBNull.Value),
                                 new SqlParameter("@FSaleLeadID", json["FID"].ToString())
                                  };
                    return _pra;
                }

                #endregion

            }
            else if (FBillID == (int)EnumBillKey.CRM_SaleLead)
            {
                #region 销售线索
                // Apart from the three required integer ids, every field follows the
                // missing-or-empty-to-DBNull rule, so a lead can be saved with no name or number.
                // @Sea stays a string here and SQL Server converts it when storing it in FToSeaID,
                // whereas the customer branch parses Sea to int first.
                SqlParameter[] _pra = {
                                  new SqlParameter("@FDeptID", Convert.ToInt32(json["FDeptVal"].ToString())),
                                  new SqlParameter("@FToDeptID", Convert.ToInt32(json["FToDeptVal"].ToString())),
                                  new SqlParameter("@FCompanyID", Convert.ToInt32(json["companyid"].ToString())),
                                  new SqlParameter("@Number",json["number"]!=null && json["number"].ToString()!=""? (object)json["number"].ToString() : DBNull.Value),
                                  new SqlParameter("@Name", json["name"]!=null && json["name"].ToString()!="" ? (object)json["name"].ToString() : DBNull.Value),
                                  new SqlParameter("@Sex", json["sex"]!=null && json["sex"].ToString()!="" ?(object)json["sex"].ToString() : DBNull.Value),
                                  new SqlParameter("@CompanyName", json["CompanyName"]!=null && json["CompanyName"].ToString()!="" ? (object)json["CompanyName"].ToString() : DBNull.Value),
                                  new SqlParameter("@AuxiliaryDept", json["AuxiliaryDept"]!=null && json["AuxiliaryDept"].ToString()!="" ? (object)json["AuxiliaryDept"].ToString() : DBNull.Value),
                                  new SqlParameter("@Equipment", json["Equipment"]!=null && json["Equipment"].ToString()!="" ? (object)json["Equipment"].ToString() : DBNull.Value),
                                  new SqlParameter("@UseBrand", json["UseBrand"]!=null && json["UseBrand"].ToString()!="" ? (object)json["UseBrand"].ToString() : DBNull.Value),
                                  new SqlParameter("@UseModel", json["UseModel"]!=null && json["UseModel"].ToString()!="" ? (object)json["UseModel"].ToString() : DBNull.Value),
                                  new SqlParameter("@Sea", json["Sea"]!=null && json["Sea"].ToString()!="" ? (object)json["Sea"].ToString() : DBNull.Value),
                                  new SqlParameter("@Form", json["Form"]!=null && json["Form"].ToString()!="" ? (object)json["Form"].ToString() : DBNull.Value),
                                  new SqlParameter("@Note", json["Note"]!=null && json["Note"].ToString()!="" ? (object)json["Note"].ToString() : DBNull.Value),
                                  new SqlParameter("@Mobile", json["mobile"]!=null && json["mobile"].ToString()!="" ? (object)json["mobile"].ToString() : DBNull.Value),
                                  new SqlParameter("@Phone", json["phone"]!=null && json["phone"].ToString()!="" ? (object)json["phone"].ToString() : DBNull.Value),
                                  new SqlParameter("@Email", json["email"]!=null && json["email"].ToString()!="" ? (object)json["email"].ToString() : DBNull.Value),
                                  new SqlParameter("@Address", json["address"]!=null && json["address"].ToString()!="" ? (object)json["address"].ToString() : DBNull.Value),
                                  new SqlParameter("@Postal", json["Postal"]!=null && json["Postal"].ToString()!="" ? (object)json["Postal"].ToString() : DBNull.Value),
                                  new SqlParameter("@Url", json["url"]!=null && json["url"].ToString()!="" ? (object)json["url"].ToString() : DBNull.Value),
                                  new SqlParameter("@UserID", FUserID),
                                  new SqlParameter("@Post", json["Post"]!=null && json["Post"].ToString()!="" ? (object)json["Post"].ToString() : DBNull.Value),
                                  new SqlParameter("@FIndustry", json["FIndustry"]!=null && json["FIndustry"].ToString()!="" ? (object)json["FIndustry"].ToString() : DBNull.Value)
                              };

                return _pra;
                #endregion
            }
            // Reached only when FBillID matches none of the three kinds, so callers that attach
            // the result to a command must handle null.
            return null;

        }
    }
}
