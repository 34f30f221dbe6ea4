/*
 * Checks a user's profile and home card as a colleague sees them. The Soap calls take the viewer
 * first and the owner second, while Api.GetUserInfo takes the owner first. Counts and department
 * belong to the owner, and the follow flags depend on the viewer.
 */
using Xunit;

namespace DorveLio.Tests
{
    public class J05_ProfileTests : ServiceTest
    {
        [Fact]
        public void UserViewsAColleaguesCardAndHomePage()
        {
            int zs = AddUser("zs", "张三", "pw", "13800000000");
            int ls = AddUser("ls", "李四", "pw", "13900000000");
            // The parent id 1 and the entry's FID 2 assume the two org rows take ids 1 and 2.
            Sql(@"insert into t_Emp(FNumber,FName,FPhone) values('E1',N'李四','0512-1111')
                update t_User set FEmpID=(select max(FID) from t_Emp) where FID=@p1
                update crm_User set FSex=0,FPosition=N'工程师',FHeadPortraitUrl='http://h/ls.jpg' where FID=@p1
                insert into crm_OrgStructure(FParentID,FCreateOrgID,FName) values(0,1,N'示例公司')
                insert into crm_OrgStructure(FParentID,FCreateOrgID,FName) values(1,1,N'销售部')
                insert into crm_OrgStructureEntry(FID,FUserID,FCreateOrgID) values(2,@p1,1)
                insert into crm_WorkCircle(FUserID) values(@p1)", zs, ls);
            Soap.AddFollow(zs, ls);

            var info = Soap.GetUserInfo(ls).Tables[0].Rows[0];
            // Sex 0 reads as 女, the department is the company name followed by the unit's, and
            // FPhone1 is the linked employee's phone.
            Assert.Equal(new object[] { "女", "示例公司销售部", "0512-1111" }, new[] { info["FSexName"], info["FDepartmentName"], info["FPhone1"] });
            var card = Soap.QueryMyIndexInfo(zs, ls).Tables[0].Rows[0];
            // 李四 has one fan (张三), follows nobody and has one post; IsFollow is 1 since 张三 follows
            // him.
            Assert.Equal("1,0,1,1", string.Join(",", card["FansNum"], card["FollowNum"], card["WorkCircleNum"], card["IsFollow"]));
            Assert.Equal(0, Soap.QueryMyIndexInfo(ls, zs).Tables[0].Rows[0]["IsFollow"]);

            var api = Json(Api.GetUserInfo(ls.ToString(), zs.ToString()))["Result"]["Table"][0];
            Assert.Equal("示例公司销售部", (string)api["FDepartment"]);
            // FollowUser holds the viewer's id when the viewer follows the owner, and 0 otherwise.
            Assert.Equal(zs, (int)api["FollowUser"]);
            Assert.Equal(0, (int)Json(Api.GetUserInfo(zs.ToString(), ls.ToString()))["Result"]["Table"][0]["FollowUser"]);
            Assert.Equal("{\"Code\":\"ok\",\"Result\":{\"Table\":[{\"FName\":\"李四\",\"FHeadPortraitUrl\":\"http://h/ls.jpg\",\"FansNum\":1,\"FollowNum\":0,\"WorkCircleNum\":1}]}}", Api.QueryMyPageInfo(zs, ls));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":{\"Table\":[{\"FHeadPortraitUrl\":\"http://h/ls.jpg\"}]}}", Api.GetUserPicture(ls.ToString()));
        }

        [Fact]
        public void ProfileOfNoOrABadUserIdIsRefused()
        {
            Assert.Equal("{\"Code\":\"showMessage\",\"Result\":\"数据异常\"}", Api.GetUserInfo("0", "1"));
            // A zero id and a non-numeric one are refused with different messages.
            Assert.Equal("{\"Code\":\"showMessage\",\"Result\":\"参数传输错误\"}", Api.GetUserInfo("abc", "1"));
        }
    }
}
