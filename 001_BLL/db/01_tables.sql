-- DorveLio CRM database: tables, views and the lookup rows the code reads by fixed id.
-- Plain T-SQL (SQL Server); the SQL Server stand-in (stubs/SqlServer) runs it on SQLite.

-- Users, employees, roles, menus (ERP tables)
CREATE TABLE t_User (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FNumber nvarchar(50), FName nvarchar(50), FMobilePhone nvarchar(20), FEmail nvarchar(100), FPwd nvarchar(200),
    FBan bit DEFAULT(0), FEmpID int, FWeChatOpenKey nvarchar(100), FBillerID int, FBillerDate datetime DEFAULT(getdate()),
    FDescription nvarchar(255))
CREATE TABLE t_Emp (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FNumber nvarchar(50), FName nvarchar(50), FPhone nvarchar(20), FEmail nvarchar(100), FMobilePhone nvarchar(20),
    FSupEmpID int, FUseOrgID int, FDepartmentID int, FPositionID int)
CREATE TABLE t_Sex (FID int PRIMARY KEY, FName nvarchar(10))
CREATE TABLE t_Role (FID int PRIMARY KEY, FName nvarchar(50))
CREATE TABLE t_RoleUser (FID int, FUserID int)
CREATE TABLE t_RoleOrg (FID int PRIMARY KEY)
CREATE TABLE t_RoleMenu (FID int, FBillID int, FBtnID nvarchar(50))
CREATE TABLE t_Tree (FID int PRIMARY KEY, FBillID int, FParentID int, FType int, FName nvarchar(50))
CREATE TABLE t_OrgGroup (FID int IDENTITY(1,1) PRIMARY KEY, FNumber nvarchar(50), FName nvarchar(100))
CREATE TABLE t_Department (FID int IDENTITY(1,1) PRIMARY KEY, FNumber nvarchar(50), FName nvarchar(100))

-- CRM organisation, data-permission roles, user profile
CREATE TABLE crm_OrgStructure (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FParentID int DEFAULT(0), FCreateOrgID int, FDepID int, FTypeID int, FNumber nvarchar(50), FName nvarchar(100),
    FDescription nvarchar(255), FIsADDept int DEFAULT(0))
CREATE TABLE crm_OrgStructureEntry (
    FEntryID int IDENTITY(1,1) PRIMARY KEY,
    FID int, FUserID int, FDepID int, FCreateOrgID int, FDepAdmin bit DEFAULT(0), FExeDirector bit DEFAULT(0), FTecDirector bit DEFAULT(0))
CREATE TABLE crm_Role (FID int IDENTITY(1,1) PRIMARY KEY, FName nvarchar(50), FDescription nvarchar(255))
CREATE TABLE crm_RolePower (FID int NOT NULL, FBillID int NOT NULL, FQuery int DEFAULT(1), FEdit int DEFAULT(1), FDelete int DEFAULT(1), FTransfer int DEFAULT(1), PRIMARY KEY (FID, FBillID))
CREATE TABLE crm_RoleUser (FRoleID int, FUserID int)
CREATE TABLE crm_TeamRole (FID int PRIMARY KEY, FName nvarchar(50))
CREATE TABLE crm_User (
    FID int PRIMARY KEY,
    FSex int, FHeadPortraitUrl nvarchar(255), FHometown nvarchar(100), FPosition nvarchar(50), FBirthday datetime,
    FEntryDate datetime, FPhone nvarchar(20), FMySelfInfo nvarchar(500), FExpertise nvarchar(255), FHobby nvarchar(255))
GO

-- Lookups and configuration
CREATE TABLE t_ItemClass (FID int PRIMARY KEY, FBillID int, FKey int, FName nvarchar(50))
CREATE TABLE t_SubMessage (FID int IDENTITY(1,1) PRIMARY KEY, FItemClassID int, FNumber nvarchar(50), FName nvarchar(100))
CREATE TABLE t_Area (FCodeID nvarchar(20) PRIMARY KEY, FName nvarchar(50), FParentID nvarchar(20) DEFAULT('0'))
CREATE TABLE t_SystemProfile (FID int IDENTITY(1,1) PRIMARY KEY, FItemClassID int, FValue nvarchar(255))
CREATE TABLE crm_BillField (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FBillID int, FSN int, FieldName nvarchar(50), FName nvarchar(50), FWidth int DEFAULT(120), FType int DEFAULT(1),
    FIsShow int DEFAULT(1), FIsIDField bit DEFAULT(0), FIDFieldName nvarchar(50) DEFAULT(''))
CREATE TABLE crm_CustAreaFilter (FID int IDENTITY(1,1) PRIMARY KEY, FName nvarchar(50), FParentID int DEFAULT(0))
CREATE TABLE t_CustNumberAndArea (FCustNumber nvarchar(50), FAreaID int)
CREATE TABLE crm_FilterProgramme (FUserID int, FBillID int, FFilterJson nvarchar(max))
GO

-- Customers and customer pools
CREATE TABLE crm_Customer (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FType int, FCreateOrgID int, FUseOrgID int, FDeptID int, FToDeptID int, FCompanyID int,
    FNumber nvarchar(50), FName nvarchar(200),
    FBillerID int, FBillerDate datetime DEFAULT(getdate()), FModifierID int, FModifierDate datetime DEFAULT(getdate()),
    FToUser int, FUsageLevel nvarchar(50), FIsExact bit DEFAULT(0), FRelationStatus nvarchar(50), FTrade nvarchar(50),
    FMarketAc nvarchar(200), FHMI nvarchar(200), FPLC nvarchar(200), FVFD nvarchar(200), FForm nvarchar(200),
    FStepping nvarchar(200), FDriver nvarchar(200), FSensor nvarchar(200), FAnnualUsageJson nvarchar(max),
    FAgentLevel nvarchar(50), FMainProducts nvarchar(200), FAgentBrand nvarchar(200), FNote nvarchar(max),
    FMobilePhone nvarchar(50), FPhone nvarchar(50), FFax nvarchar(50), FEmail nvarchar(100), FWebsite nvarchar(200),
    FAddress nvarchar(255), FProvince nvarchar(20), FCity nvarchar(20), FCounty nvarchar(20),
    FToSeaID int, FIsDeal int DEFAULT(0), FLatitude nvarchar(50), FLongitude nvarchar(50), FMapLocation nvarchar(255),
    FSaleLead int, FBan bit DEFAULT(0), FBanDate datetime, FBanerID int, FReturn nvarchar(255),
    FGetTime datetime, FGetStatus int, FLastFollowUpDate datetime, FDealerReferences int, FBusinessID bigint,
    FBusinessOpportunityID int, FBusinessOpportunityContactID int)
CREATE TABLE crm_CustomerTeam (FID int, FUserID int, FPower int DEFAULT(0), FBan bit DEFAULT(0), FTeamRole int, FPlantArea nvarchar(100), FDivision nvarchar(100))
CREATE TABLE crm_CustomerBinding (FID int, FBindingID int, FBingingType int DEFAULT(0))
CREATE TABLE crm_CustomerSea (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FNumber nvarchar(50), FName nvarchar(100), FParentID int DEFAULT(0), FToUser int,
    FBillerID int, FBillerDate datetime DEFAULT(getdate()), FModifierID int, FModifierDate datetime,
    FGoAndGetRule int DEFAULT(0), FGetRule int DEFAULT(0), FMax int DEFAULT(0), FClearRule1 int DEFAULT(0), FClearRule2 int DEFAULT(0),
    FReturnRule1 int DEFAULT(0), FReturnRule2 int DEFAULT(0), FReturnRule3 int DEFAULT(0), FTransferRule int DEFAULT(0))
CREATE TABLE crm_CustomerSeaManageUser (FID int, FUserID int)
CREATE TABLE crm_CustomerSeaLeaguerUser (FID int, FUserID int)
CREATE TABLE crm_HMIAnalysis (
    FID int, FGUID nvarchar(50), FBrand nvarchar(100), FModel nvarchar(100), FPrice nvarchar(50), FConsumption nvarchar(50),
    FProportion nvarchar(50), FSupplier nvarchar(100), FEquipment nvarchar(100), FFactor nvarchar(100), FDate datetime DEFAULT(getdate()))
CREATE TABLE crm_CustProductUsage (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FCustID int, FModel nvarchar(100), FQty decimal(18,2), FRemark nvarchar(255), FUserID int, FDate datetime DEFAULT(getdate()))
CREATE TABLE crm_BusinessInformation (
    FID bigint IDENTITY(1,1) PRIMARY KEY,
    FName nvarchar(200), FNumber nvarchar(50), FEstablishDate nvarchar(50), FLegalPerson nvarchar(50), FRegNo nvarchar(50),
    FCreditNo nvarchar(50), FRecordTime datetime DEFAULT(getdate()))
CREATE TABLE crm_BusinessInterfaceCall (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FUserID int, FSearch nvarchar(200), FSuccess bit, FReason nvarchar(255), FRecordTime datetime DEFAULT(getdate()))
CREATE TABLE t_Customer (FID int IDENTITY(1,1) PRIMARY KEY, FNumber nvarchar(50), FName nvarchar(200), FPhone nvarchar(50), FBillerDate datetime DEFAULT(getdate()))
CREATE TABLE crm_LocationPoint (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FObject int, FBillID int, FLongitude nvarchar(50), FLatitude nvarchar(50), FLocation nvarchar(255), FCustomName nvarchar(100), FBan bit DEFAULT(0))
GO

-- Contacts
CREATE TABLE crm_CustContact (
    FEntryID int IDENTITY(1,1) PRIMARY KEY,
    FID int, FNumber nvarchar(50), FName nvarchar(50), FSex int, FToDeptID int, FDeptID int, FCompanyID int,
    FAuxiliaryDeptID int, FDeptName nvarchar(100), FPost nvarchar(50), FNote nvarchar(max),
    FMobilePhone nvarchar(50), FPhone nvarchar(50), FEmail nvarchar(100),
    FProvince nvarchar(20), FCity nvarchar(20), FCounty nvarchar(20), FAddress nvarchar(255), FPostalCode nvarchar(20),
    FToUser int, FBillerID int, FBillerDate datetime DEFAULT(getdate()), FModifierID int, FModifierDate datetime DEFAULT(getdate()),
    FBan bit DEFAULT(0), FBanDate datetime, FBanerID int, FGetTime datetime, FLastFollowUpDate datetime,
    FSaleForm nvarchar(50), FPlantArea nvarchar(100), FDivision nvarchar(100), FSaleLeadID int)
CREATE TABLE crm_CustContactTeam (FID int, FUserID int, FPower int DEFAULT(0), FBan bit DEFAULT(0), FTeamRole int, FPlantArea nvarchar(100), FDivision nvarchar(100))
GO

-- Sales leads and lead pools
CREATE TABLE crm_SaleLead (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FNumber nvarchar(50), FName nvarchar(50), FSex int, FCompanyName nvarchar(200), FDeptName nvarchar(100), FPost nvarchar(50),
    FEquipment nvarchar(200), FUseBrand nvarchar(200), FUseModel nvarchar(200), FToSeaID int, FForm int,
    FNote nvarchar(max), FMobilePhone nvarchar(50), FPhone nvarchar(50), FEmail nvarchar(100), FAddress nvarchar(255),
    FPostalCode nvarchar(20), FWebSite nvarchar(200), FToUser int,
    FBillerID int, FBillerDate datetime DEFAULT(getdate()), FModifierID int, FModifierDate datetime DEFAULT(getdate()),
    FGetTime datetime, FGetStatus int, FDeptID int, FToDeptID int, FCompanyID int, FAuxiliaryDeptID int, FIndustry nvarchar(50),
    FBan bit DEFAULT(0), FBanDate datetime, FBanerID int, FReturn nvarchar(255), FReturnIdentification int,
    FCustomerID int, FBusinessID bigint, FLastFollowUpDate datetime)
CREATE TABLE crm_SaleLeadTeam (FID int, FUserID int, FPower int DEFAULT(0), FBan bit DEFAULT(0), FTeamRole int, FPlantArea nvarchar(100), FDivision nvarchar(100))
CREATE TABLE crm_SaleLeadSea (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FNumber nvarchar(50), FName nvarchar(100), FParentID int DEFAULT(0), FToUser int,
    FBillerID int, FBillerDate datetime DEFAULT(getdate()), FModifierID int, FModifierDate datetime,
    FMax int DEFAULT(0), FGoAndGetRule int DEFAULT(0), FGetRule int DEFAULT(0),
    FClearRule1 int DEFAULT(0), FClearRule2 int DEFAULT(0), FReturnRule1 int DEFAULT(0), FReturnRule2 int DEFAULT(0),
    FReturnRule3 int DEFAULT(0), FTransferRule int DEFAULT(0))
CREATE TABLE crm_SaleLeadSeaManageUser (FID int, FUserID int)
CREATE TABLE crm_SaleLeadSeaLeaguerUser (FID int, FUserID int)
CREATE TABLE crm_TransformationLog (FSaleLeadID int, FBillID int, FObjID int, FUserID int, FNote nvarchar(255), FDate datetime DEFAULT(getdate()))
CREATE TABLE t_Item (FID int IDENTITY(1,1) PRIMARY KEY, FCreateOrgID int, FUseOrgID int, FNumber nvarchar(50), FName nvarchar(200), FBillID int)
GO

-- Work circle (posts, activity records) and social features
CREATE TABLE crm_WorkCircle (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FUserID int, FContent nvarchar(max), FShowObject int DEFAULT(0), FDateTime datetime DEFAULT(getdate()),
    FLikeNum int DEFAULT(0), FForwardNum int DEFAULT(0), FIsForward int DEFAULT(0), FForwardID int, FFromPort nvarchar(20),
    FOpenType int DEFAULT(0), FType int DEFAULT(0), FVisitType int, FvisitObject int, FLongitude nvarchar(50), FLatitude nvarchar(50),
    FAddress nvarchar(255), FNeeds nvarchar(max), FLocationPoint int)
CREATE TABLE crm_WorkCircleComment (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FWorkCircleID int, FUserID int, FContent nvarchar(max), FDateTime datetime DEFAULT(getdate()), FReplyID int, FReplyUserID int, FFromPort nvarchar(20))
CREATE TABLE crm_Like (FWorkCircleID int, FUserID int)
CREATE TABLE crm_Collection (FWorkCircleID int, FUserID int, FDate datetime DEFAULT(getdate()))
CREATE TABLE crm_Message (FUserID int, FWorkCircleID int, FDateTime datetime DEFAULT(getdate()), FIsRead bit DEFAULT(0), FMessageType nvarchar(10))
CREATE TABLE crm_Follow (FUserID int NOT NULL, FollowUserID int NOT NULL, PRIMARY KEY (FUserID, FollowUserID))
CREATE TABLE crm_Fans (FUserID int PRIMARY KEY, FansNum int DEFAULT(0), FollowNum int DEFAULT(0))
CREATE TABLE crm_ImagePath (FID int IDENTITY(1,1) PRIMARY KEY, FWorkCircleID int, FUrl nvarchar(255))
CREATE TABLE crm_EnclosurePath (FID int IDENTITY(1,1) PRIMARY KEY, FWorkCircleID int, FFileName nvarchar(255), FFileIcon nvarchar(255), FUrl nvarchar(255), FFileSize nvarchar(50))
GO

-- Logs, records
CREATE TABLE crm_OperationLog (FID int IDENTITY(1,1) PRIMARY KEY, FBillID int, FObjID int, FOperUserID int, FOperType nvarchar(255), FDate datetime DEFAULT(getdate()))
CREATE TABLE crm_LoginLog (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FUserID int, FTerminal nvarchar(50), FIP nvarchar(50), FDate datetime DEFAULT(getdate()), FAddress nvarchar(255), FEquipmentType nvarchar(50))
CREATE TABLE crm_Record (fid int IDENTITY(1,1) PRIMARY KEY, FCustomerName nvarchar(200), distributor nvarchar(200), FState nvarchar(50), createtime datetime DEFAULT(getdate()), status int DEFAULT(0))
GO

-- Service work orders (bill 63)
CREATE TABLE crm_WorkServiceReq (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FServiceNo nvarchar(50), FServiceType int, FServiceSrc int, FServiceStatus int DEFAULT(1), FSubmitDate datetime DEFAULT(getdate()),
    FReqCustID int, FSubmit nvarchar(50), FHMIBrand nvarchar(100), FHMISupplier nvarchar(100), FPLCBrand nvarchar(100),
    FPLCSupplier nvarchar(100), FPluralisticBrand nvarchar(100), FpluralisticSupplier nvarchar(100), FProblemDes nvarchar(max),
    FServiceCustID int, FServiceCustName nvarchar(200), FContacts nvarchar(50), FDept nvarchar(50), FTelPhonoe nvarchar(50),
    FDate datetime, FAddress nvarchar(255), FCompany int, FFromCompany int, FPost nvarchar(50), FPlantArea nvarchar(100),
    FDivision nvarchar(100), FProject nvarchar(200), FCodeID nvarchar(50), FCodeDate datetime, FStatementDate datetime,
    FServiceMode nvarchar(20), FLastFollowUpDate datetime)
CREATE TABLE crm_WorkServiceReq_Entry (
    FWorkServiceID int, FSeq int, FGoodsId int, FGoodsName nvarchar(200), FGoodsType nvarchar(50), FGoodsNumber nvarchar(50),
    FGoodsModel nvarchar(100), FNotes nvarchar(max))
CREATE TABLE crm_WorkServiceReq_User (FWorkServiceID int, FUserID int, FObjectID int)
CREATE TABLE crm_WorkServiceImages (FWorkServiceID int, FType int, FUrl nvarchar(255))
CREATE TABLE crm_WorkServiceDispatch (FEntryID int IDENTITY(1,1) PRIMARY KEY, FWorkServiceID int,
    FStartUserID int, FStartDate datetime, FStartContent nvarchar(max), FEndUserID int, FEndDate datetime, FEndContent nvarchar(max))
CREATE TABLE crm_WorkServicePlan (
    FEntryID int IDENTITY(1,1) PRIMARY KEY,
    FWorkServiceID int, FPlanContent nvarchar(max), FStartDate datetime, FEndDate datetime, FStatus int DEFAULT(0),
    FBillerID int, FBillerDate datetime DEFAULT(getdate()), FModifierID int, FModifierDate datetime)
CREATE TABLE crm_WorkServicePlan_Entry (FPlanID int, FTechUserID int)
CREATE TABLE crm_WorkServerComment (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FWorkServerID int, FDate datetime DEFAULT(getdate()), FType int, FProblemSolving nvarchar(50), FRemainingProblems nvarchar(max),
    FServiceAttitude nvarchar(50), FTesponseTime nvarchar(50), FTimely nvarchar(50), FReasonable nvarchar(50),
    FTechnicalLevel nvarchar(50), FOpinions nvarchar(max), FCustID int)
GO

-- ERP goods and sales orders (read by the reports)
CREATE TABLE t_Goods (FID int IDENTITY(1,1) PRIMARY KEY, FNumber nvarchar(50), FName nvarchar(200), FModel nvarchar(100), FItemClassID int, FWordKey nvarchar(200))
CREATE TABLE t_SEOrder (
    FID int IDENTITY(1,1) PRIMARY KEY,
    FNumber nvarchar(50), FDate datetime, FAuditDate datetime, FStatus int DEFAULT(0), FCustID int, FSalerID int, FOrgID int,
    FProvinceRecord nvarchar(50), FCityRecord nvarchar(50))
CREATE TABLE t_SEOrderEntry (
    FEntryID int IDENTITY(1,1) PRIMARY KEY,
    FID int, FUUID nvarchar(50) DEFAULT(newid()), FGoodsID int, FQty decimal(18,4), FPrice decimal(18,4), FAmount decimal(18,2))
CREATE TABLE t_SEOrderEntryOrderType (FID int, FEntryUUID nvarchar(50), FEntryTerminalCust nvarchar(200))
GO

-- Automatic e-mail
CREATE TABLE t_SetSendEmail (FID int IDENTITY(1,1) PRIMARY KEY, FName nvarchar(100), FIsStart bit DEFAULT(0), FReportBillID int, FSendTime nvarchar(50))
CREATE TABLE t_SetSendEmailUser (FID int, FUserID int, FUserEmail nvarchar(100))
CREATE TABLE t_SendEmailRecord (FEmailID int, FDate datetime DEFAULT(getdate()), FEmailTitle nvarchar(255))
CREATE TABLE t_SendEmailLog (FSendEmailID int, FUserEmail nvarchar(100), FTitle nvarchar(255), FUserID int, FDate datetime DEFAULT(getdate()), FMsg nvarchar(max))
CREATE TABLE t_EmailOrgStructure (FID int IDENTITY(1,1) PRIMARY KEY, FParentID int DEFAULT(0), FName nvarchar(100), FReportBillID int)
CREATE TABLE t_EmailOrgStructureEntry (FID int, FUserID int, FIsAdmin bit DEFAULT(0))
GO

-- Key accounts (大客户): uuid keys, status 0 active / 2 deleted
CREATE TABLE crm_bigcustomer_info (
    FCustomerID int IDENTITY(1,1) PRIMARY KEY,
    uuid nvarchar(50) DEFAULT(newid()), uuid_show nvarchar(100), name nvarchar(200), Fname nvarchar(200), enterprise_id nvarchar(50),
    start_date nvarchar(50), oper_name nvarchar(50), reg_no nvarchar(50), credit_no nvarchar(50), levels nvarchar(50),
    industry nvarchar(100), state nvarchar(50), scale nvarchar(50), manager int, manager_name nvarchar(50),
    organization nvarchar(50), organization_name nvarchar(100), address nvarchar(255), poi_cur nvarchar(100),
    main_business nvarchar(255), equipment nvarchar(255), annual_turnover nvarchar(50), deliver nvarchar(100),
    payment nvarchar(100), concession nvarchar(100), concession_model nvarchar(100), listed nvarchar(50), asset nvarchar(50),
    credit nvarchar(50), status int DEFAULT(0), createuser int, createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime)
CREATE TABLE crm_bigcustomer_channel_record (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    name nvarchar(200), levels nvarchar(50), telphone nvarchar(50), turnover nvarchar(50), Total_people nvarchar(50),
    found_time date, Annual_sales nvarchar(50), plc nvarchar(100), sensor nvarchar(100), servo nvarchar(100), vfd nvarchar(100),
    driver nvarchar(100), driver_sales nvarchar(50), plc_sales nvarchar(50), sensor_sales nvarchar(50), servo_sales nvarchar(50),
    vfd_sales nvarchar(50))
CREATE TABLE crm_bigcustomer_channel_Brand (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    lastAnnual_sales nvarchar(50), client_name nvarchar(200), client_rate nvarchar(50), client_output nvarchar(50))
CREATE TABLE crm_bigcustomer_channel_Brand_slave (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    brand_top int, brand nvarchar(100), Annual_sales nvarchar(50), Support_policy nvarchar(max))
CREATE TABLE crm_bigcustomer_channel_people (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime)
CREATE TABLE crm_bigcustomer_channel_peoplerecord (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime, groups nvarchar(50), depart nvarchar(100))
CREATE TABLE crm_bigcustomer_channelConflict (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime, createtime2 datetime)
CREATE TABLE crm_bigcustomer_clue (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime)
CREATE TABLE crm_bigcustomer_complaintdetail (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime, complaintdate datetime, title nvarchar(200))
CREATE TABLE crm_bigcustomer_FAEGW (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime, visitdate datetime)
CREATE TABLE crm_bigcustomer_AfterSales (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    afterdate datetime, afterpeople nvarchar(50), model nvarchar(100), sn nvarchar(100), reason nvarchar(max), solution nvarchar(max),
    quote nvarchar(50), acwp nvarchar(50), differerntial nvarchar(50), paymentmethod nvarchar(50), rma_doa nvarchar(50))
CREATE TABLE crm_bigcustomer_follow (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    Visittime date, visitdepart nvarchar(100), visitway nvarchar(50), Visitor nvarchar(50), visitobject nvarchar(100),
    depart nvarchar(100), follow nvarchar(max), problem nvarchar(max), problempoint nvarchar(max), problemdetail nvarchar(max),
    problemdone nvarchar(max), problemlevel nvarchar(50))
CREATE TABLE crm_bigcustomer_info_model (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    product nvarchar(100), model nvarchar(100), lastyearcount nvarchar(50), proportion nvarchar(50))
CREATE TABLE crm_bigcustomer_infodetail (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    group_uuid nvarchar(50), industry nvarchar(100), model nvarchar(100))
CREATE TABLE crm_bigcustomer_infodetail_competitive (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    group_uuid nvarchar(50), brand nvarchar(100), model nvarchar(100), price nvarchar(50), eau nvarchar(50), eau_percentage nvarchar(50),
    supplier nvarchar(100), used_devices nvarchar(200), reason nvarchar(max), remark nvarchar(max))
CREATE TABLE crm_bigcustomer_infodetail_contacts (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    group_uuid nvarchar(50), depart nvarchar(100), jobname nvarchar(50), name nvarchar(50), phone nvarchar(50), qq_wx nvarchar(50), remark nvarchar(max))
CREATE TABLE crm_bigcustomer_infodetail_products (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    group_uuid nvarchar(50), project nvarchar(100), brand nvarchar(100), series nvarchar(100), eau nvarchar(50), supplier nvarchar(100), remark nvarchar(max))
CREATE TABLE crm_bigcustomer_infodetail_radars (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    group_uuid nvarchar(50), name nvarchar(50), name2 nvarchar(50), context int)
CREATE TABLE crm_bigcustomer_project (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    name nvarchar(255), project_status nvarchar(255), schedule nvarchar(255), total nvarchar(255), timeon nvarchar(255),
    endtime nvarchar(255), standalone nvarchar(255), process_section nvarchar(255), linebody nvarchar(255),
    process_section_text nvarchar(255), linebody_text nvarchar(255), competitors nvarchar(255), competitors_success nvarchar(255),
    source nvarchar(255), leading_depart nvarchar(255), leading_commissioner nvarchar(255), leading_commissioner_tel nvarchar(255),
    leading_manage nvarchar(255), leading_manage_tel nvarchar(255), leading_director nvarchar(255), leading_director_tel nvarchar(255),
    quarter1_total nvarchar(255), quarter2_total nvarchar(255), quarter3_total nvarchar(255), quarter4_total nvarchar(255),
    quarter1_reson nvarchar(255), quarter2_reson nvarchar(255), quarter3_reson nvarchar(255), quarter4_reson nvarchar(255),
    quarter1af_text nvarchar(255), quarter2af_text nvarchar(255), quarter3af_text nvarchar(255), quarter4af_text nvarchar(255),
    quarter1be_text nvarchar(255), quarter2be_text nvarchar(255), quarter3be_text nvarchar(255), quarter4be_text nvarchar(255),
    contractor_text nvarchar(255), remark nvarchar(255))
-- exactly these 13 columns in this order: the code UNIONs select * with 13-column rows
CREATE TABLE crm_bigcustomer_Structure (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, name nvarchar(200), describe nvarchar(500),
    levels int, panel nvarchar(50), type int DEFAULT(0), createuser int, createtime datetime DEFAULT(getdate()),
    updateuser int, updatetime datetime, status int DEFAULT(0), name_s nvarchar(200))
CREATE TABLE crm_bigcustomer_StruGrid (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, groups nvarchar(50), title nvarchar(100), describe nvarchar(255), levels int, panel nvarchar(50))
CREATE TABLE crm_bigcustomer_Strupeople (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    usercode int, username nvarchar(50), haverole nvarchar(50), powers nvarchar(10), tab nvarchar(100), tab_area nvarchar(100))
CREATE TABLE crm_bigcustomer_version (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime, version nvarchar(50))
CREATE TABLE crm_bigcustomer_wot (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    depart nvarchar(100), groups nvarchar(50), name nvarchar(50), phone nvarchar(50), qq_wx nvarchar(50))
CREATE TABLE crm_BigCustomer_WOT_Project (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    TeamStartTime nvarchar(50), TeamEndTime nvarchar(50), project nvarchar(200))
CREATE TABLE crm_BigCustomer_WOT_Experience (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime,
    MainSystem nvarchar(max), TeamHonor nvarchar(max), Appraise nvarchar(max))
CREATE TABLE crm_BigCustomer_WOT_TeamMembers (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime, name nvarchar(50), post nvarchar(50), phone nvarchar(50))
CREATE TABLE crm_BigCustomer_WOT_Director (
    uuid nvarchar(50) NOT NULL DEFAULT(newid()) PRIMARY KEY, FCustomerID int, status int DEFAULT(0), createuser int,
    createtime datetime DEFAULT(getdate()), updateuser int, updatetime datetime, name nvarchar(50), StartTime datetime)
CREATE TABLE crm_BigCustomerBasic_Rank (
    FBigCustomerID int, FBrand nvarchar(100), FProportion decimal(18,2), FProportion2 nvarchar(50), FValue nvarchar(50),
    FSupplie nvarchar(100), updateuser int, updatetime datetime DEFAULT(getdate()))
CREATE TABLE crm_BigCustContactOrg (FID int IDENTITY(1,1) PRIMARY KEY, FCustomerID int, FParentID int DEFAULT(0), FName nvarchar(100))
GO

-- Views: base columns plus display texts (*Name = t_User/org names, *Text = t_SubMessage captions of the stored ids)
CREATE VIEW view_crm_CustomerInfo AS
SELECT t1.FID, t1.FNumber, t1.FName, t1.FType,
    CASE t1.FType WHEN 1 THEN N'经销商' WHEN 2 THEN N'终端客户' ELSE N'其他' END FTypeText,
    t1.FCreateOrgID, t1.FUseOrgID, t1.FDeptID, d.FName FDeptName, t1.FToDeptID, td.FName FToDeptName, t1.FCompanyID, co.FName FCompanyName,
    t1.FBillerID, ub.FName FBillerName, t1.FBillerDate, t1.FModifierID, um.FName FModifierName, t1.FModifierDate,
    t1.FProvince, ap.FName FProvinceText, t1.FCity, ac.FName FCityText, t1.FCounty, an.FName FCountyText,
    t1.FAddress, t1.FMobilePhone, t1.FPhone, t1.FFax, t1.FEmail, t1.FWebsite, t1.FToUser, ut.FName FToUserName,
    t1.FUsageLevel, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FUsageLevel+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FUsageLevelText,
    t1.FIsExact,
    t1.FRelationStatus, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FRelationStatus+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FRelationStatusText,
    t1.FTrade, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FTrade+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FTradeText,
    t1.FMarketAc, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FMarketAc+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FMarketAcText,
    t1.FHMI, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FHMI+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FHMIText,
    t1.FPLC, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FPLC+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FPLCText,
    t1.FVFD, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FVFD+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FVFDText,
    t1.FForm, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FForm+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FFormText,
    t1.FAgentBrand, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FAgentBrand+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FAgentBrandText,
    t1.FMainProducts, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FMainProducts+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FMainProductsText,
    t1.FAgentLevel, stuff((select ','+s.FName from t_SubMessage s where ','+t1.FAgentLevel+',' like '%,'+convert(varchar(10),s.FID)+',%' for xml path('')),1,1,'') FAgentLevelText,
    t1.FStepping, t1.FDriver, t1.FSensor, t1.FAnnualUsageJson, t1.FNote, t1.FLongitude, t1.FLatitude, t1.FMapLocation,
    t1.FToSeaID, sea.FName FToSeaName, sea.FGoAndGetRule, t1.FIsDeal, t1.FSaleLead, t1.FBan, t1.FBanerID, t1.FBanDate, t1.FReturn,
    t1.FGetTime, isnull(t1.FGetStatus, CASE WHEN isnull(t1.FToUser,0)>0 THEN 1 ELSE 0 END) FGetStatus,
    CASE WHEN isnull(t1.FGetStatus, CASE WHEN isnull(t1.FToUser,0)>0 THEN 1 ELSE 0 END)=1 THEN N'已领取' ELSE N'未领取' END FGetStatusText,
    t1.FLastFollowUpDate, t1.FDealerReferences, dr.FName FDealerReferencesName, t1.FBusinessID,
    t1.FBusinessOpportunityID, CAST(NULL AS nvarchar(200)) FBusinessOpportunityName,
    t1.FBusinessOpportunityContactID, CAST(NULL AS nvarchar(200)) FBusinessOpportunityContactName
FROM crm_Customer t1
LEFT JOIN crm_OrgStructure d ON d.FID=t1.FDeptID
LEFT JOIN crm_OrgStructure td ON td.FID=t1.FToDeptID
LEFT JOIN crm_OrgStructure co ON co.FID=t1.FCompanyID
LEFT JOIN t_User ub ON ub.FID=t1.FBillerID
LEFT JOIN t_User um ON um.FID=t1.FModifierID
LEFT JOIN t_User ut ON ut.FID=t1.FToUser
LEFT JOIN t_Area ap ON ap.FCodeID=t1.FProvince
LEFT JOIN t_Area ac ON ac.FCodeID=t1.FCity
LEFT JOIN t_Area an ON an.FCodeID=t1.FCounty
LEFT JOIN crm_CustomerSea sea ON sea.FID=t1.FToSeaID
LEFT JOIN t_Customer dr ON dr.FID=t1.FDealerReferences
GO

CREATE VIEW view_crm_CustContact AS
SELECT t1.FEntryID, t1.FID, c.FName CustomerName, t1.FNumber, t1.FName, t1.FSex, sx.FName FSexText,
    t1.FToDeptID, t1.FDeptID, t1.FCompanyID, t1.FAuxiliaryDeptID, isnull(dp.FName, t1.FDeptName) FDeptName, t1.FPost, t1.FNote,
    t1.FMobilePhone, t1.FPhone, t1.FEmail, t1.FProvince, ap.FName FProvinceText, t1.FCity, ac.FName FCityText,
    t1.FCounty, an.FName FCountyText, t1.FAddress, t1.FPostalCode,
    t1.FToUser, ut.FName FToUserName, t1.FBillerID, ub.FName FBillerName, t1.FBillerDate, t1.FModifierID, um.FName FModifierName, t1.FModifierDate,
    t1.FBan, t1.FBanerID, t1.FBanDate, t1.FGetTime, t1.FLastFollowUpDate, t1.FSaleForm, t1.FSaleLeadID, t1.FPlantArea, t1.FDivision
FROM crm_CustContact t1
LEFT JOIN crm_Customer c ON c.FID=t1.FID
LEFT JOIN t_Sex sx ON sx.FID=t1.FSex
LEFT JOIN t_SubMessage dp ON dp.FID=t1.FAuxiliaryDeptID
LEFT JOIN t_Area ap ON ap.FCodeID=t1.FProvince
LEFT JOIN t_Area ac ON ac.FCodeID=t1.FCity
LEFT JOIN t_Area an ON an.FCodeID=t1.FCounty
LEFT JOIN t_User ut ON ut.FID=t1.FToUser
LEFT JOIN t_User ub ON ub.FID=t1.FBillerID
LEFT JOIN t_User um ON um.FID=t1.FModifierID
GO

CREATE VIEW view_crm_SaleLead AS
SELECT t1.FID, t1.FNumber, t1.FName, t1.FSex, sx.FName FSexText, t1.FCompanyName, t1.FAuxiliaryDeptID,
    isnull(dp.FName, t1.FDeptName) FDeptName, t1.FPost, t1.FEquipment, t1.FUseBrand, t1.FUseModel,
    t1.FAddress, t1.FPhone, t1.FMobilePhone, t1.FEmail, t1.FWebSite, t1.FPostalCode, t1.FNote,
    t1.FForm, fm.FName FFormName, t1.FIndustry, ind.FName FIndustryName,
    t1.FDeptID, t1.FToDeptID, t1.FCompanyID, t1.FBillerID, ub.FName FBillerName, t1.FBillerDate, t1.FModifierID, um.FName FModifierName, t1.FModifierDate,
    t1.FReturn, t1.FReturnIdentification, ri.FName FReturnIdentificationName, t1.FBan, t1.FBanerID, t1.FBanDate,
    isnull(t1.FGetStatus, CASE WHEN isnull(t1.FToUser,0)>0 THEN 1 ELSE 0 END) FGetStatus,
    CASE WHEN isnull(t1.FGetStatus, CASE WHEN isnull(t1.FToUser,0)>0 THEN 1 ELSE 0 END)=1 THEN N'已领取' ELSE N'未领取' END FGetStatusText,
    t1.FGetTime, t1.FToSeaID, sea.FName FToSeaName, sea.FGoAndGetRule, t1.FToUser, ut.FName FToUserName,
    t1.FCustomerID, t1.FBusinessID, t1.FLastFollowUpDate
FROM crm_SaleLead t1
LEFT JOIN t_Sex sx ON sx.FID=t1.FSex
LEFT JOIN t_SubMessage dp ON dp.FID=t1.FAuxiliaryDeptID
LEFT JOIN t_SubMessage fm ON fm.FID=t1.FForm
LEFT JOIN t_SubMessage ind ON convert(varchar(10),ind.FID)=t1.FIndustry
LEFT JOIN t_SubMessage ri ON ri.FID=t1.FReturnIdentification
LEFT JOIN crm_SaleLeadSea sea ON sea.FID=t1.FToSeaID
LEFT JOIN t_User ut ON ut.FID=t1.FToUser
LEFT JOIN t_User ub ON ub.FID=t1.FBillerID
LEFT JOIN t_User um ON um.FID=t1.FModifierID
GO

CREATE VIEW view_crm_CustomerSea AS
SELECT t1.FID, t1.FNumber, t1.FName, t1.FParentID, p.FName FParentName, t1.FToUser, ut.FName FToUserName,
    t1.FBillerID, ub.FName FBillerName, t1.FBillerDate, t1.FModifierID, um.FName FModifierName, t1.FModifierDate,
    t1.FGoAndGetRule, t1.FGetRule, t1.FMax, t1.FClearRule1, t1.FClearRule2, t1.FReturnRule1, t1.FReturnRule2, t1.FReturnRule3,
    t1.FTransferRule,
    stuff((select ','+u.FName from t_User u where u.FID in(select FUserID from crm_CustomerSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUser,
    stuff((select ','+u.FName from t_User u where u.FID in(select FUserID from crm_CustomerSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUser,
    (select count(1) from crm_Customer where FToSeaID=t1.FID) FObjectNum
FROM crm_CustomerSea t1
LEFT JOIN crm_CustomerSea p ON p.FID=t1.FParentID
LEFT JOIN t_User ut ON ut.FID=t1.FToUser
LEFT JOIN t_User ub ON ub.FID=t1.FBillerID
LEFT JOIN t_User um ON um.FID=t1.FModifierID
GO

CREATE VIEW view_crm_SaleLeadSea AS
SELECT t1.FID, t1.FNumber, t1.FName, t1.FParentID, p.FName FParentName, t1.FToUser, ut.FName FToUserName,
    t1.FBillerID, ub.FName FBillerName, t1.FBillerDate, t1.FModifierID, um.FName FModifierName, t1.FModifierDate,
    t1.FGoAndGetRule, t1.FGetRule, t1.FMax, t1.FClearRule1, t1.FClearRule2, t1.FReturnRule1, t1.FReturnRule2, t1.FReturnRule3,
    t1.FTransferRule,
    stuff((select ','+u.FName from t_User u where u.FID in(select FUserID from crm_SaleLeadSeaManageUser where FID=t1.FID) for xml path('')),1,1,'') FManageUser,
    stuff((select ','+u.FName from t_User u where u.FID in(select FUserID from crm_SaleLeadSeaLeaguerUser where FID=t1.FID) for xml path('')),1,1,'') FLeaguerUser,
    (select count(1) from crm_SaleLead where FToSeaID=t1.FID) FObjectNum
FROM crm_SaleLeadSea t1
LEFT JOIN crm_SaleLeadSea p ON p.FID=t1.FParentID
LEFT JOIN t_User ut ON ut.FID=t1.FToUser
LEFT JOIN t_User ub ON ub.FID=t1.FBillerID
LEFT JOIN t_User um ON um.FID=t1.FModifierID
GO

-- Rows the code reads by fixed id
-- sex: 女 -> 0, other -> 1
INSERT INTO t_Sex (FID, FName) VALUES (0, N'女')
INSERT INTO t_Sex (FID, FName) VALUES (1, N'男')

-- administrator role (t_RoleUser FID=1 marks an administrator)
INSERT INTO t_Role (FID, FName) VALUES (1, N'系统管理员')
INSERT INTO t_RoleOrg (FID) VALUES (1)
-- the administrator (t_User.FNumber 'administrator'; users otherwise come from the ERP), in role 1;
-- password 123456, stored DES-encrypted (Security.DESEncrypt) as the mini program's login compares it
INSERT INTO t_User (FNumber, FName, FPwd, FBan) VALUES (N'administrator', N'系统管理员', N'rUQsxjD/D7g=', 0)
INSERT INTO crm_User (FID) SELECT FID FROM t_User WHERE FNumber = N'administrator'
INSERT INTO t_RoleUser (FID, FUserID) SELECT 1, FID FROM t_User WHERE FNumber = N'administrator'

-- menu tree: root 103 (CRM), FType 2 menus under it, FType 3 bills under the menus, FType 9 buttons under each bill
INSERT INTO t_Tree (FID, FBillID, FParentID, FType, FName) VALUES
(1, 103, 0, 1, N'CRM'),
(2, 1031, 103, 2, N'客户管理'), (3, 1032, 103, 2, N'线索管理'), (4, 1033, 103, 2, N'公海管理'), (5, 1034, 103, 2, N'服务管理'),
(10, 53, 1031, 3, N'客户'), (11, 54, 1031, 3, N'联系人'), (12, 55, 1031, 3, N'公共客户'),
(13, 56, 1032, 3, N'销售线索'), (14, 57, 1032, 3, N'公共线索'),
(15, 58, 1033, 3, N'线索公海管理'), (16, 59, 1033, 3, N'客户公海管理'),
(17, 63, 1034, 3, N'服务工单')
INSERT INTO t_Tree (FID, FBillID, FParentID, FType, FName) VALUES
(101, 5301, 53, 9, N'新增'), (102, 5302, 53, 9, N'修改'), (103, 5303, 53, 9, N'删除'), (104, 5304, 53, 9, N'转移'),
(105, 5305, 53, 9, N'退回公海池'), (106, 5306, 53, 9, N'作废'), (107, 5307, 53, 9, N'新增团队成员'), (108, 5308, 53, 9, N'修改团队成员'),
(109, 5309, 53, 9, N'移除团队成员'), (110, 5310, 53, 9, N'合并'), (111, 5311, 53, 9, N'打卡点维护'),
(121, 5401, 54, 9, N'新增'), (122, 5402, 54, 9, N'修改'), (123, 5403, 54, 9, N'删除'), (124, 5404, 54, 9, N'转移'),
(125, 5405, 54, 9, N'作废'), (126, 5406, 54, 9, N'新增团队成员'), (127, 5407, 54, 9, N'修改团队成员'), (128, 5408, 54, 9, N'移除团队成员'),
(129, 5409, 54, 9, N'合并'),
(141, 5501, 55, 9, N'领取'), (142, 5502, 55, 9, N'分配'), (143, 5503, 55, 9, N'改变分组'), (144, 5504, 55, 9, N'删除'),
(161, 5601, 56, 9, N'新增'), (162, 5602, 56, 9, N'修改'), (163, 5603, 56, 9, N'删除'), (164, 5604, 56, 9, N'转移'),
(165, 5605, 56, 9, N'退回公海池'), (166, 5606, 56, 9, N'作废'), (167, 5607, 56, 9, N'新增团队成员'), (168, 5608, 56, 9, N'修改团队成员'),
(169, 5609, 56, 9, N'移除团队成员'), (170, 5610, 56, 9, N'合并'), (171, 5611, 56, 9, N'转换'),
(181, 5701, 57, 9, N'领取'), (182, 5702, 57, 9, N'分配'), (183, 5703, 57, 9, N'改变分组'), (184, 5704, 57, 9, N'删除'),
(201, 5801, 58, 9, N'新增'), (202, 5802, 58, 9, N'修改'), (203, 5803, 58, 9, N'删除'), (204, 5804, 58, 9, N'批量添加成员'), (205, 5805, 58, 9, N'批量删除成员'),
(221, 5901, 59, 9, N'新增'), (222, 5902, 59, 9, N'修改'), (223, 5903, 59, 9, N'删除'), (224, 5904, 59, 9, N'批量添加成员'), (225, 5905, 59, 9, N'批量删除成员'),
(241, 6301, 63, 9, N'新建'), (242, 6302, 63, 9, N'编辑'), (243, 6303, 63, 9, N'删除'), (244, 6304, 63, 9, N'结单'),
(245, 6305, 63, 9, N'ts确认'), (246, 6306, 63, 9, N'区域主管确认'), (247, 6307, 63, 9, N'技术负责人确认'), (248, 6308, 63, 9, N'产品技术人员确认'),
(249, 6309, 63, 9, N'Plan'), (250, 6310, 63, 9, N'Analyze')

-- item classes: FBillID 2 = system settings (FKey 2 e-mail, 3 SMS), FBillID 23 = CRM drop-down lists
INSERT INTO t_ItemClass (FID, FBillID, FKey, FName) VALUES
(1, 2, 2, N'邮箱验证'), (2, 2, 3, N'手机验证'),
(11, 23, 1011, N'组织架构类型'), (13, 23, 1013, N'活动记录类型'), (14, 23, 1014, N'部门'), (16, 23, 1016, N'线索来源'), (17, 23, 1017, N'所属行业')
INSERT INTO t_SystemProfile (FItemClassID, FValue) VALUES (1, N'localhost'), (1, N'25'), (1, N'crm@localhost'), (2, N'DorveLio'), (2, N'SMS_CRM_VERIFY')
-- activity types: FNumber = crm_WorkCircle.FType (1 visit, 3 field record)
INSERT INTO t_SubMessage (FItemClassID, FNumber, FName) VALUES
(11, N'01', N'公司'), (11, N'02', N'部门'), (11, N'03', N'小组'),
(13, N'1', N'客户拜访'), (13, N'2', N'电话沟通'), (13, N'3', N'外勤'), (13, N'4', N'现场技术服务'),
(14, N'01', N'采购部'), (14, N'02', N'技术部'), (14, N'03', N'生产部'), (14, N'04', N'设备部'), (14, N'05', N'管理层'),
(16, N'01', N'展会'), (16, N'02', N'网络推广'), (16, N'03', N'电话营销'), (16, N'04', N'客户介绍'), (16, N'05', N'其他'),
(17, N'01', N'包装机械'), (17, N'02', N'纺织机械'), (17, N'03', N'食品机械'), (17, N'04', N'印刷机械'), (17, N'05', N'其他')

-- team roles (team members without one are 普通成员)
INSERT INTO crm_TeamRole (FID, FName) VALUES (1, N'销售负责人'), (2, N'技术支持'), (3, N'商务助理')

-- key-account radar axes (template rows: group_uuid '0')
INSERT INTO crm_bigcustomer_infodetail_radars (FCustomerID, group_uuid, name, name2, createtime) VALUES
(0, '0', N'技术认可', 'tech', '2020-01-01 00:00:01'), (0, '0', N'价格接受', 'price', '2020-01-01 00:00:02'),
(0, '0', N'服务满意', 'service', '2020-01-01 00:00:03'), (0, '0', N'品牌影响', 'brand', '2020-01-01 00:00:04'),
(0, '0', N'客户关系', 'relation', '2020-01-01 00:00:05')

-- list/detail screen columns (FType 1 list, 2 merge, 3 both; FIsShow -1 hidden; FIsIDField = the id column, not updated by a merge)
INSERT INTO crm_BillField (FBillID, FSN, FieldName, FName, FType, FIsShow, FIsIDField, FIDFieldName) VALUES
(53, 1, 'FID', N'ID', 3, 0, 1, ''), (53, 2, 'FNumber', N'编码', 3, 1, 0, ''), (53, 3, 'FName', N'客户名称', 3, 1, 0, ''),
(53, 4, 'FTypeText', N'客户类型', 1, 1, 0, ''), (53, 5, 'FToUserName', N'负责人', 3, 1, 0, 'FToUser'), (53, 6, 'FDeptName', N'部门', 1, 1, 0, ''),
(53, 7, 'FUsageLevelText', N'使用等级', 1, 1, 0, ''), (53, 8, 'FRelationStatusText', N'关系状态', 1, 1, 0, ''), (53, 9, 'FPhone', N'电话', 3, 1, 0, ''),
(53, 10, 'FProvinceText', N'省份', 1, 1, 0, ''), (53, 11, 'FCityText', N'城市', 1, 1, 0, ''), (53, 12, 'FAddress', N'地址', 3, 1, 0, ''),
(53, 13, 'FTradeText', N'行业', 1, 1, 0, ''), (53, 14, 'FAgentLevelText', N'代理等级', 1, 1, 0, ''), (53, 15, 'FToSeaName', N'所属公海', 1, 1, 0, ''),
(53, 16, 'FLastFollowUpDate', N'最后跟进时间', 1, 1, 0, ''), (53, 17, 'FBillerName', N'创建人', 1, 1, 0, ''), (53, 18, 'FBillerDate', N'创建时间', 1, 1, 0, ''),
(54, 1, 'FEntryID', N'ID', 3, 0, 1, ''), (54, 2, 'FName', N'姓名', 3, 1, 0, ''), (54, 3, 'CustomerName', N'所属客户', 1, 1, 0, ''),
(54, 4, 'FSexText', N'性别', 1, 1, 0, ''), (54, 5, 'FDeptName', N'部门', 1, 1, 0, ''), (54, 6, 'FPost', N'职位', 3, 1, 0, ''),
(54, 7, 'FMobilePhone', N'手机', 3, 1, 0, ''), (54, 8, 'FPhone', N'电话', 3, 1, 0, ''), (54, 9, 'FEmail', N'邮箱', 3, 1, 0, ''),
(54, 10, 'FToUserName', N'负责人', 1, 1, 0, ''), (54, 11, 'FBillerName', N'创建人', 1, 1, 0, ''), (54, 12, 'FBillerDate', N'创建时间', 1, 1, 0, ''),
(55, 1, 'FID', N'ID', 1, 0, 1, ''), (55, 2, 'FNumber', N'编码', 1, 1, 0, ''), (55, 3, 'FName', N'客户名称', 1, 1, 0, ''),
(55, 4, 'FToSeaName', N'所属公海', 1, 1, 0, ''), (55, 5, 'FUsageLevelText', N'使用等级', 1, 1, 0, ''), (55, 6, 'FRelationStatusText', N'关系状态', 1, 1, 0, ''),
(55, 7, 'FProvinceText', N'省份', 1, 1, 0, ''), (55, 8, 'FPhone', N'电话', 1, 1, 0, ''), (55, 9, 'FReturn', N'退回原因', 1, 1, 0, ''),
(55, 10, 'FGetStatusText', N'领取状态', 1, 1, 0, ''), (55, 11, 'FBillerName', N'创建人', 1, 1, 0, ''), (55, 12, 'FBillerDate', N'创建时间', 1, 1, 0, ''),
(56, 1, 'FID', N'ID', 3, 0, 1, ''), (56, 2, 'FNumber', N'编码', 3, 1, 0, ''), (56, 3, 'FName', N'姓名', 3, 1, 0, ''),
(56, 4, 'FCompanyName', N'公司名称', 3, 1, 0, ''), (56, 5, 'FDeptName', N'部门', 1, 1, 0, ''), (56, 6, 'FPost', N'职位', 3, 1, 0, ''),
(56, 7, 'FMobilePhone', N'手机', 3, 1, 0, ''), (56, 8, 'FPhone', N'电话', 3, 1, 0, ''), (56, 9, 'FEmail', N'邮箱', 3, 1, 0, ''),
(56, 10, 'FAddress', N'地址', 3, 1, 0, ''), (56, 11, 'FFormName', N'线索来源', 1, 1, 0, ''), (56, 12, 'FToUserName', N'负责人', 1, 1, 0, ''),
(56, 13, 'FToSeaName', N'所属线索池', 1, 1, 0, ''), (56, 14, 'FBillerName', N'创建人', 1, 1, 0, ''), (56, 15, 'FBillerDate', N'创建时间', 1, 1, 0, ''),
(57, 1, 'FID', N'ID', 1, 0, 1, ''), (57, 2, 'FNumber', N'编码', 1, 1, 0, ''), (57, 3, 'FName', N'姓名', 1, 1, 0, ''),
(57, 4, 'FCompanyName', N'公司名称', 1, 1, 0, ''), (57, 5, 'FDeptName', N'部门', 1, 1, 0, ''), (57, 6, 'FPost', N'职位', 1, 1, 0, ''),
(57, 7, 'FMobilePhone', N'手机', 1, 1, 0, ''), (57, 8, 'FPhone', N'电话', 1, 1, 0, ''), (57, 9, 'FEmail', N'邮箱', 1, 1, 0, ''),
(57, 10, 'FFormName', N'线索来源', 1, 1, 0, ''), (57, 11, 'FToSeaName', N'所属线索池', 1, 1, 0, ''), (57, 12, 'FReturn', N'退回原因', 1, 1, 0, ''),
(57, 13, 'FReturnIdentificationName', N'退回标识', 1, 1, 0, ''), (57, 14, 'FGetStatusText', N'领取状态', 1, 1, 0, ''),
(57, 15, 'FBillerName', N'创建人', 1, 1, 0, ''), (57, 16, 'FBillerDate', N'创建时间', 1, 1, 0, ''),
(58, 1, 'FID', N'ID', 1, 0, 1, ''), (58, 2, 'FNumber', N'编码', 1, 1, 0, ''), (58, 3, 'FName', N'线索池名称', 1, 1, 0, ''),
(58, 4, 'FParentName', N'上级线索池', 1, 1, 0, ''), (58, 5, 'FManageUser', N'管理员', 1, 1, 0, ''), (58, 6, 'FLeaguerUser', N'成员', 1, 1, 0, ''),
(58, 7, 'FMax', N'最大保有量', 1, 1, 0, ''), (58, 8, 'FObjectNum', N'线索数', 1, 1, 0, ''), (58, 9, 'FBillerName', N'创建人', 1, 1, 0, ''),
(58, 10, 'FBillerDate', N'创建时间', 1, 1, 0, ''),
(59, 1, 'FID', N'ID', 1, 0, 1, ''), (59, 2, 'FNumber', N'编码', 1, 1, 0, ''), (59, 3, 'FName', N'公海名称', 1, 1, 0, ''),
(59, 4, 'FParentName', N'上级公海', 1, 1, 0, ''), (59, 5, 'FManageUser', N'管理员', 1, 1, 0, ''), (59, 6, 'FLeaguerUser', N'成员', 1, 1, 0, ''),
(59, 7, 'FMax', N'最大保有量', 1, 1, 0, ''), (59, 8, 'FObjectNum', N'客户数', 1, 1, 0, ''), (59, 9, 'FBillerName', N'创建人', 1, 1, 0, ''),
(59, 10, 'FBillerDate', N'创建时间', 1, 1, 0, ''),
(63, 1, 'FID', N'ID', 1, 0, 1, ''), (63, 2, 'FServiceNo', N'工单号', 1, 1, 0, ''), (63, 3, 'FReqCustName', N'申请客户', 1, 1, 0, ''),
(63, 4, 'FServiceCustName', N'服务客户', 1, 1, 0, ''), (63, 5, 'FServiceStatusText', N'状态', 1, 1, 0, ''), (63, 6, 'FContacts', N'联系人', 1, 1, 0, ''),
(63, 7, 'FTelPhonoe', N'联系电话', 1, 1, 0, ''), (63, 8, 'FAddress', N'地址', 1, 1, 0, ''), (63, 9, 'FDate', N'预约日期', 1, 1, 0, ''),
(63, 10, 'FSubmit', N'提交人', 1, 1, 0, ''), (63, 11, 'FSubmitDate', N'提交时间', 1, 1, 0, '')
GO
