-- DorveLio CRM: the database's stored procedures and its one table-valued function.
-- Plain T-SQL for SQL Server; one CREATE per batch, batches separated by GO.

-- 拆分字符串: 按 @Separator 拆分 @String, 返回 [Value]; @SkipEmpty = 1 时跳过空项
CREATE FUNCTION [dbo].[obj_SplitString](@String nvarchar(max), @Separator nvarchar(10), @SkipEmpty int)
RETURNS TABLE
AS
RETURN (
    WITH T(FStart, FEnd) AS (
        SELECT CONVERT(bigint, 1), CONVERT(bigint, CHARINDEX(@Separator, @String))
        UNION ALL
        SELECT CONVERT(bigint, FEnd + LEN(@Separator)), CONVERT(bigint, CHARINDEX(@Separator, @String, FEnd + LEN(@Separator)))
        FROM T WHERE FEnd > 0
    )
    SELECT [Value] FROM (
        SELECT SUBSTRING(@String, FStart, CASE WHEN FEnd > 0 THEN FEnd - FStart ELSE LEN(@String) + 1 END) [Value] FROM T
    ) s
    WHERE @SkipEmpty <> 1 OR [Value] <> ''
)
GO

-- 销售报表的订单范围: 已审核(FStatus=2)订单行, 业务员属于邮件组织(FReportBillID 3003)中用户负责的节点及下级(管理员为全部),
-- @FEmailOrgID 非空时只取所选节点及下级; 管理员且未选节点时为全部订单。FDate 取 @DateFiled 所指的日期(FDate / FAuditDate)
CREATE FUNCTION [dbo].[obj_SalesScopeOrders](@FUserID int, @FEmailOrgID nvarchar(max), @DateFiled nvarchar(50))
RETURNS TABLE
AS
RETURN (
    WITH T AS (
        SELECT t1.FID, CASE WHEN @FEmailOrgID = '' OR CHARINDEX(',' + CONVERT(varchar(20), t1.FID) + ',', ',' + @FEmailOrgID + ',') > 0 THEN 1 ELSE 0 END FIn
        FROM t_EmailOrgStructure t1
        WHERE t1.FReportBillID = 3003 AND ((EXISTS (SELECT 1 FROM t_RoleUser WHERE FUserID = @FUserID AND FID = 1) AND ISNULL(t1.FParentID, 0) = 0)
            OR EXISTS (SELECT 1 FROM t_EmailOrgStructureEntry t2 WHERE t2.FID = t1.FID AND t2.FUserID = @FUserID AND t2.FIsAdmin = 1))
        UNION ALL
        SELECT U.FID, CASE WHEN T.FIn = 1 OR CHARINDEX(',' + CONVERT(varchar(20), U.FID) + ',', ',' + @FEmailOrgID + ',') > 0 THEN 1 ELSE 0 END
        FROM t_EmailOrgStructure U INNER JOIN T ON U.FParentID = T.FID
    )
    SELECT so.FCustID, so.FSalerID, se.FGoodsID, se.FQty, se.FAmount, CASE @DateFiled WHEN 'FAuditDate' THEN so.FAuditDate ELSE so.FDate END FDate
    FROM t_SEOrder so INNER JOIN t_SEOrderEntry se ON se.FID = so.FID
    WHERE so.FStatus = 2 AND ((EXISTS (SELECT 1 FROM t_RoleUser WHERE FUserID = @FUserID AND FID = 1) AND @FEmailOrgID = '') OR so.FSalerID IN (
        SELECT u.FEmpID FROM T INNER JOIN t_EmailOrgStructureEntry t3 ON t3.FID = T.FID INNER JOIN t_User u ON u.FID = t3.FUserID WHERE T.FIn = 1))
)
GO

-- 服务单号: 'FW' + @Date(yyyyMMdd) + 当日流水号(3位), 如 FW20240501001
CREATE PROCEDURE [dbo].[SP_WorkServerNo]
    @Date nvarchar(8)
AS
BEGIN
    DECLARE @No int
    SELECT @No = ISNULL(MAX(CONVERT(int, SUBSTRING(FServiceNo, LEN(@Date) + 3, 10))), 0) + 1
    FROM crm_WorkServiceReq WHERE FServiceNo LIKE 'FW' + @Date + '%'
    SELECT 'FW' + @Date + CASE WHEN @No < 1000 THEN RIGHT('00' + CONVERT(varchar(10), @No), 3) ELSE CONVERT(varchar(10), @No) END FServiceNo
END
GO

-- 经销商公司销售排行: 当月(@Date 为月初)按销售额排名的经销商, 及当年累计
-- 范围: 邮件组织(FReportBillID 3003)中用户负责的节点及下级(管理员为全部), @FEmailOrgID 非空时只取所选节点及下级; 订单业务员 t_SEOrder.FSalerID = t_User.FEmpID
-- 列: FRank, FCustID, FCustNumber, FCustName, FMonthQty, FMonthAmount, FYearQty, FYearAmount
CREATE PROCEDURE [dbo].[SP_CompanySalesRanking]
    @FUserID int,
    @FEmailOrgID nvarchar(max),
    @Date nvarchar(20),
    @DateFiled nvarchar(50) = 'FDate'
AS
BEGIN
    DECLARE @Begin datetime, @End datetime, @YearBegin datetime
    SET @Begin = CONVERT(datetime, @Date)
    SET @End = DATEADD(MONTH, 1, @Begin)
    SET @YearBegin = CONVERT(datetime, LEFT(@Date, 4) + '-01-01')

    ;WITH O AS (SELECT * FROM [dbo].[obj_SalesScopeOrders](@FUserID, @FEmailOrgID, @DateFiled))
    SELECT ROW_NUMBER() OVER (ORDER BY SUM(CASE WHEN O.FDate >= @Begin THEN O.FAmount ELSE 0 END) DESC, c.FNumber) FRank,
        c.FID FCustID, c.FNumber FCustNumber, c.FName FCustName,
        SUM(CASE WHEN O.FDate >= @Begin THEN O.FQty ELSE 0 END) FMonthQty, SUM(CASE WHEN O.FDate >= @Begin THEN O.FAmount ELSE 0 END) FMonthAmount,
        SUM(O.FQty) FYearQty, SUM(O.FAmount) FYearAmount
    FROM O INNER JOIN t_Customer c ON c.FID = O.FCustID
    WHERE O.FDate >= @YearBegin AND O.FDate < @End
    GROUP BY c.FID, c.FNumber, c.FName
    ORDER BY FRank
END
GO

-- 线索来源转换分析: 期间内新建的线索(未作废)按来源统计数量与转换情况
-- 列: FFormID, FFormName, FLeadQty, FConvertQty(已转换), FCustomerQty(转客户), FContactQty(转联系人), FConvertRate(%)
CREATE PROCEDURE [dbo].[SP_ClueSourceConversionAnalysisReport]
    @BeginDate nvarchar(30),
    @EndDate nvarchar(30),
    @FFroms nvarchar(max)
AS
BEGIN
    SELECT t1.FForm FFormID, ISNULL(t2.FName, '') FFormName, COUNT(1) FLeadQty,
        SUM(CASE WHEN t1.FCustomerID IS NULL THEN 0 ELSE 1 END) FConvertQty,
        SUM(ISNULL(t3.FCust, 0)) FCustomerQty, SUM(ISNULL(t3.FContact, 0)) FContactQty,
        CONVERT(decimal(18, 2), SUM(CASE WHEN t1.FCustomerID IS NULL THEN 0 ELSE 1 END) * 100.0 / COUNT(1)) FConvertRate
    FROM crm_SaleLead t1
    LEFT JOIN t_SubMessage t2 ON t2.FID = t1.FForm
    LEFT JOIN (SELECT FSaleLeadID, MAX(CASE WHEN FBillID = 53 THEN 1 ELSE 0 END) FCust, MAX(CASE WHEN FBillID = 54 THEN 1 ELSE 0 END) FContact
        FROM crm_TransformationLog GROUP BY FSaleLeadID) t3 ON t3.FSaleLeadID = t1.FID
    WHERE t1.FBillerDate >= CONVERT(datetime, @BeginDate) AND t1.FBillerDate <= CONVERT(datetime, @EndDate) AND ISNULL(t1.FBan, 0) = 0
        AND (@FFroms = '' OR t1.FForm IN (SELECT [Value] FROM [dbo].[obj_SplitString](@FFroms, ',', 1)))
    GROUP BY t1.FForm, t2.FName
    ORDER BY FLeadQty DESC, t1.FForm
END
GO

-- 客户动态: 期间内每个用户新建的客户数、客户活动记录数、跟进的客户数
-- 范围: 管理员为全部部门, 否则为用户任部门管理员(FDepAdmin)的部门及下级, 另加用户本人; @FilterID(部门ID列表)非空时只取所选部门及下级
-- 列: FUserID, FUserName, FAddCustQty, FDynamicQty, FFollowCustQty
CREATE PROCEDURE [dbo].[SP_AddCustDynamicReport]
    @FUserID nvarchar(20),
    @BeginDate nvarchar(30),
    @EndDate nvarchar(30),
    @FilterID nvarchar(max)
AS
BEGIN
    DECLARE @Begin datetime, @End datetime, @All int
    SET @Begin = CONVERT(datetime, @BeginDate)
    SET @End = CONVERT(datetime, @EndDate)
    SELECT @All = COUNT(1) FROM t_RoleUser WHERE FUserID = @FUserID AND FID = 1

    ;WITH T AS (
        SELECT t1.FID, CASE WHEN @FilterID = '' OR CHARINDEX(',' + CONVERT(varchar(20), t1.FID) + ',', ',' + @FilterID + ',') > 0 THEN 1 ELSE 0 END FIn
        FROM crm_OrgStructure t1
        WHERE (@All > 0 AND ISNULL(t1.FParentID, 0) = 0)
            OR EXISTS (SELECT 1 FROM crm_OrgStructureEntry t2 WHERE t2.FID = t1.FID AND t2.FUserID = @FUserID AND t2.FDepAdmin = 1)
        UNION ALL
        SELECT U.FID, CASE WHEN T.FIn = 1 OR CHARINDEX(',' + CONVERT(varchar(20), U.FID) + ',', ',' + @FilterID + ',') > 0 THEN 1 ELSE 0 END
        FROM crm_OrgStructure U INNER JOIN T ON U.FParentID = T.FID
    )
    SELECT u.FID FUserID, u.FName FUserName,
        (SELECT COUNT(1) FROM crm_Customer c WHERE c.FBillerID = u.FID AND c.FBillerDate >= @Begin AND c.FBillerDate <= @End) FAddCustQty,
        (SELECT COUNT(1) FROM crm_WorkCircle w WHERE w.FUserID = u.FID AND w.FVisitType = 53 AND w.FDateTime >= @Begin AND w.FDateTime <= @End) FDynamicQty,
        (SELECT COUNT(DISTINCT w.FvisitObject) FROM crm_WorkCircle w WHERE w.FUserID = u.FID AND w.FVisitType = 53 AND w.FDateTime >= @Begin AND w.FDateTime <= @End) FFollowCustQty
    FROM t_User u
    WHERE u.FID IN (SELECT t3.FUserID FROM T INNER JOIN crm_OrgStructureEntry t3 ON t3.FID = T.FID WHERE T.FIn = 1)
        OR (u.FID = @FUserID AND @FilterID = '')
    ORDER BY FAddCustQty DESC, FDynamicQty DESC, u.FName
END
GO

-- 经销商销售汇总: @FYear 年按 区域/经销商/业务员 汇总各月销售额
-- 范围同 SP_CompanySalesRanking; @FCustomer(经销商名称或编码)、@FSalesperson(业务员姓名)为模糊筛选
-- 列: FAreaName, FCustNumber, FCustName, FSalesperson, FMonth1..FMonth12(金额), FTotalQty, FTotal(金额)
CREATE PROCEDURE [dbo].[SP_DistributorSalesSummary]
    @FUserID int,
    @FEmailOrgID nvarchar(max),
    @FCustomer nvarchar(200),
    @FSalesperson nvarchar(50),
    @FYear nvarchar(4),
    @DateFiled nvarchar(50) = 'FDate'
AS
BEGIN
    DECLARE @Begin datetime, @End datetime
    SET @Begin = CONVERT(datetime, @FYear + '-01-01')
    SET @End = DATEADD(YEAR, 1, @Begin)

    ;WITH O AS (SELECT * FROM [dbo].[obj_SalesScopeOrders](@FUserID, @FEmailOrgID, @DateFiled))
    SELECT ISNULL(s.FName, '') FAreaName, c.FNumber FCustNumber, c.FName FCustName, ISNULL(m.FName, '') FSalesperson,
        SUM(CASE WHEN MONTH(O.FDate) = 1 THEN O.FAmount ELSE 0 END) FMonth1,
        SUM(CASE WHEN MONTH(O.FDate) = 2 THEN O.FAmount ELSE 0 END) FMonth2,
        SUM(CASE WHEN MONTH(O.FDate) = 3 THEN O.FAmount ELSE 0 END) FMonth3,
        SUM(CASE WHEN MONTH(O.FDate) = 4 THEN O.FAmount ELSE 0 END) FMonth4,
        SUM(CASE WHEN MONTH(O.FDate) = 5 THEN O.FAmount ELSE 0 END) FMonth5,
        SUM(CASE WHEN MONTH(O.FDate) = 6 THEN O.FAmount ELSE 0 END) FMonth6,
        SUM(CASE WHEN MONTH(O.FDate) = 7 THEN O.FAmount ELSE 0 END) FMonth7,
        SUM(CASE WHEN MONTH(O.FDate) = 8 THEN O.FAmount ELSE 0 END) FMonth8,
        SUM(CASE WHEN MONTH(O.FDate) = 9 THEN O.FAmount ELSE 0 END) FMonth9,
        SUM(CASE WHEN MONTH(O.FDate) = 10 THEN O.FAmount ELSE 0 END) FMonth10,
        SUM(CASE WHEN MONTH(O.FDate) = 11 THEN O.FAmount ELSE 0 END) FMonth11,
        SUM(CASE WHEN MONTH(O.FDate) = 12 THEN O.FAmount ELSE 0 END) FMonth12,
        SUM(O.FQty) FTotalQty, SUM(O.FAmount) FTotal
    FROM O
    INNER JOIN t_Customer c ON c.FID = O.FCustID
    LEFT JOIN t_Emp m ON m.FID = O.FSalerID
    LEFT JOIN t_CustNumberAndArea a ON a.FCustNumber = c.FNumber
    LEFT JOIN t_SubMessage s ON s.FID = a.FAreaID
    WHERE O.FDate >= @Begin AND O.FDate < @End
        AND (c.FName LIKE '%' + @FCustomer + '%' OR c.FNumber LIKE '%' + @FCustomer + '%')
        AND ISNULL(m.FName, '') LIKE '%' + @FSalesperson + '%'
    GROUP BY s.FName, c.FNumber, c.FName, m.FName
    ORDER BY s.FName, SUM(O.FAmount) DESC
END
GO

-- 区域综合销售统计: @FYear 年按 区域/产品系列(t_Goods.FItemClassID -> t_ItemClass) 汇总各月销售额
-- 范围同 SP_CompanySalesRanking; @FSeries 为系列ID列表, 空为全部
-- 列: FAreaName, FSeriesName, FMonth1..FMonth12(金额), FTotalQty, FTotal(金额)
CREATE PROCEDURE [dbo].[SP_NationalSalesStatistics]
    @FUserID int,
    @FEmailOrgID nvarchar(max),
    @FYear nvarchar(4),
    @FSeries nvarchar(max),
    @DateFiled nvarchar(50) = 'FDate'
AS
BEGIN
    DECLARE @Begin datetime, @End datetime
    SET @Begin = CONVERT(datetime, @FYear + '-01-01')
    SET @End = DATEADD(YEAR, 1, @Begin)

    ;WITH O AS (SELECT * FROM [dbo].[obj_SalesScopeOrders](@FUserID, @FEmailOrgID, @DateFiled))
    SELECT ISNULL(s.FName, '') FAreaName, ISNULL(ic.FName, '') FSeriesName,
        SUM(CASE WHEN MONTH(O.FDate) = 1 THEN O.FAmount ELSE 0 END) FMonth1,
        SUM(CASE WHEN MONTH(O.FDate) = 2 THEN O.FAmount ELSE 0 END) FMonth2,
        SUM(CASE WHEN MONTH(O.FDate) = 3 THEN O.FAmount ELSE 0 END) FMonth3,
        SUM(CASE WHEN MONTH(O.FDate) = 4 THEN O.FAmount ELSE 0 END) FMonth4,
        SUM(CASE WHEN MONTH(O.FDate) = 5 THEN O.FAmount ELSE 0 END) FMonth5,
        SUM(CASE WHEN MONTH(O.FDate) = 6 THEN O.FAmount ELSE 0 END) FMonth6,
        SUM(CASE WHEN MONTH(O.FDate) = 7 THEN O.FAmount ELSE 0 END) FMonth7,
        SUM(CASE WHEN MONTH(O.FDate) = 8 THEN O.FAmount ELSE 0 END) FMonth8,
        SUM(CASE WHEN MONTH(O.FDate) = 9 THEN O.FAmount ELSE 0 END) FMonth9,
        SUM(CASE WHEN MONTH(O.FDate) = 10 THEN O.FAmount ELSE 0 END) FMonth10,
        SUM(CASE WHEN MONTH(O.FDate) = 11 THEN O.FAmount ELSE 0 END) FMonth11,
        SUM(CASE WHEN MONTH(O.FDate) = 12 THEN O.FAmount ELSE 0 END) FMonth12,
        SUM(O.FQty) FTotalQty, SUM(O.FAmount) FTotal
    FROM O
    LEFT JOIN t_Customer c ON c.FID = O.FCustID
    LEFT JOIN t_CustNumberAndArea a ON a.FCustNumber = c.FNumber
    LEFT JOIN t_SubMessage s ON s.FID = a.FAreaID
    LEFT JOIN t_Goods g ON g.FID = O.FGoodsID
    LEFT JOIN t_ItemClass ic ON ic.FID = g.FItemClassID
    WHERE O.FDate >= @Begin AND O.FDate < @End
        AND (@FSeries = '' OR g.FItemClassID IN (SELECT [Value] FROM [dbo].[obj_SplitString](@FSeries, ',', 1)))
    GROUP BY s.FName, ic.FName
    ORDER BY s.FName, ic.FName
END
GO
