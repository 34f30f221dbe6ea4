/*
 * Exposes the CRM operations of a WCF service by handing each call to one of two business-logic
 * objects, BLL_CRMService or BLL_CRMPublic, and in most cases returning their DataSet, DataTable,
 * string or numeric results unchanged. Per-call instancing gives every request a fresh service
 * object, with fresh copies of both business objects, so no state carries between calls through
 * this class. A few operations add logic of their own. Single-record lookups and some lists go
 * through the class's own GetOneData and GetListData operations with a fixed bill id and sort
 * order. ReleaseWorkCircle turns a numeric result into "OK" or "Fail", and IsBanAndButtonPower
 * runs a ban-status check before a button-permission check.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DorveLio.BLL;
using System.Data;
using DorveLio.Module;

namespace DorveLio.WCFService.CRMService
{
    /// <summary>
    /// PerCall means WCF builds a new DorveLioCRMService for each operation call and discards it
    /// afterwards. The two field initialisers therefore run once per request, and concurrent
    /// callers never share the business objects through this class.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class DorveLioCRMService : IDorveLioCRMService
    {
        /// <summary>
        /// Takes the login, profile, follow, team-membership and most single-record customer,
        /// contact, lead and sea calls below. It is created anew with every per-call instance.
        /// </summary>
        BLL_CRMService bll = new BLL_CRMService();
        /// <summary>
        /// Takes the generic bill-driven calls (GetListData, GetOneData, button methods), the
        /// work-circle queries, and the work-server, location, report and organisation calls. It is
        /// independent of bll, and this class passes nothing between the two.
        /// </summary>
        BLL_CRMPublic _public = new BLL_CRMPublic();

        /// <summary>
        /// The credentials reach the business layer as given. The shape of the returned DataSet,
        /// including what an unknown user or a wrong password yields, is decided there, not here.
        /// </summary>
        public DataSet UserLogin(string FName, string FPwd)
        {
            return bll.UserLogin(FName, FPwd);
        }

        /// <summary>
        /// Boolean permission answer for one user id, computed entirely in BLL_CRMService.
        /// </summary>
        public bool IsPowerCrm(int FUserID)
        {
            return bll.IsPowerCrm(FUserID);
        }

        public DataSet GetUserInfo(int FUserID)
        {
            return bll.GetUserInfo(FUserID);
        }

        /// <summary>
        /// All profile fields are passed positionally in the same order. Reordering this parameter
        /// list without matching BLL_CRMService.UpdateUserInfo would still compile and would
        /// silently swap same-typed values such as FHometown and FPosition, or FBirthday and
        /// FEntryDate.
        /// </summary>
        public int UpdateUserInfo(int FID, string FSex, string FHometown, string FPosition, DateTime FBirthday, DateTime FEntryDate, string FMySelfInfo, string FExpertise, string FPhone, string FHobby, string FName)
        {
            return bll.UpdateUserInfo(FID, FSex, FHometown, FPosition, FBirthday, FEntryDate, FMySelfInfo, FExpertise, FPhone, FHobby, FName);
        }

        /// <summary>
        /// The new password comes before the old one here and in the bll call. Both are strings, so
        /// a swapped argument order would still compile.
        /// </summary>
        public int UpdateUserPwd(int FID, string pwd, string OldPwd)
        {
            return bll.UpdateUserPwd(FID, pwd, OldPwd);
        }

        /// <summary>
        /// Parameterless, and returns a single DataTable rather than a DataSet, unlike most queries
        /// in this class.
        /// </summary>
        public DataTable EmailVerify()
        {
            return bll.EmailVerify();
        }

        public DataTable MobileVerify()
        {
            return bll.MobileVerify();
        }

        /// <summary>
        /// Both contact values and the Type string are handed over together. Which of them matters
        /// for a given Type is decided by the business layer.
        /// </summary>
        public string NumberOccupation(string FEmail, string FMobilePhone, string Type)
        {
            return bll.NumberOccupation(FEmail, FMobilePhone, Type);
        }

        /// <summary>
        /// Takes the same Email, Phone and Type triple as NumberOccupation, here tied to user FID.
        /// The int result is returned exactly as bll computes it.
        /// </summary>
        public int BindingInfo(int FID, string Email, string Phone, string Type)
        {
            return bll.BindingInfo(FID, Email, Phone, Type);
        }

        public int ReleaseInfo(int FID, string Type)
        {
            return bll.ReleaseInfo(FID, Type);
        }

        /// <summary>
        /// Passes on only the Url string it is given. No file handling or path check happens here.
        /// </summary>
        public int UpdateUserPicture(int FID, string Url)
        {
            return bll.UpdateUserPicture(FID, Url);
        }

        /// <summary>
        /// Shares BLL_CRMPublic.QueryDynamic with QueryOneWorkCircle. The literal 0 in the fifth
        /// position is the slot QueryOneWorkCircle fills with a work-circle id, so list queries
        /// pass no single id. When a .NET caller omits the trailing arguments, the defaults apply:
        /// Search null, the three type filters 0 and limit 10. For example, QueryWorkCircle(7, 2,
        /// t, 0) asks for page 2 with limit 10.
        /// </summary>
        public DataSet QueryWorkCircle(int FID, int pageindex, string QueryType, int ThirdManID, string Search = null, int FType = 0, int FVisitType = 0, int FvisitObject = 0, int limit = 10)
        {
            return _public.QueryDynamic(FID, pageindex, QueryType, ThirdManID, 0, Search, FType, FVisitType, FvisitObject, limit);
        }

        /// <summary>
        /// Reuses QueryDynamic for one entry: page fixed at 1, the query type fixed to the literal
        /// "单条" rather than a caller value, third-party id 0, and FWorkCircleID in the id slot.
        /// FUserID goes first, matching FID in QueryWorkCircle. QueryDynamic's remaining parameters
        /// are left to their defaults, which is why this five-argument call compiles.
        /// </summary>
        public DataSet QueryOneWorkCircle(int FWorkCircleID, int FUserID)
        {
            return _public.QueryDynamic(FUserID, 1, "单条", 0, FWorkCircleID);
        }

        /// <summary>
        /// The business layer returns the publish result as a string. The try below normalises it
        /// before it reaches the client.
        /// </summary>
        public string ReleaseWorkCircle(int FID, string Content, string ImagePaths, crm_EnclosurePath[] elist, string AtUserID, string FFromPort, int OpenType, int FType, int FVisitType, int FvisitObject, string FLongitude, string FLatitude, string choiceAddressTitle, string FNeeds, string FLocationPoint)
        {
            string str = _public.ReleaseWorkCircle(FID, Content, ImagePaths, elist, AtUserID, FFromPort, OpenType, FType, FVisitType, FvisitObject, FLongitude, FLatitude, choiceAddressTitle, FNeeds, FLocationPoint);

            // Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
            // beyond the int range, and both land in the catch. A null string converts to 0
            // without throwing.
            try
            {
                // A positive number becomes "OK" and zero or negative becomes "Fail". For example,
                // "12" gives "OK", while "0", "-3" and null (converted to 0) give "Fail".
                return (Convert.ToInt32(str) > 0) ? "OK" : "Fail";
            }
            catch (Exception)
            {
                // Non-numeric text, such as a message from the business layer, reaches the client
                // unchanged. Callers must therefore treat anything other than "OK" and "Fail" as
                // that raw text.
                return str;
            }
        }

        /// <summary>
        /// The business layer's string is returned as is. Unlike ReleaseWorkCircle, there is no
        /// conversion to "OK" or "Fail" here.
        /// </summary>
        public string Fabulous(int FWorkCircleID, int FUserID)
        {
            return bll.Fabulous(FWorkCircleID, FUserID);
        }

        /// <summary>
        /// Routed to _public rather than bll. The reply ids and CommentType pass through unchanged
        /// for the business layer to interpret.
        /// </summary>
        public string Comment(int FWorkCircleID, int FUserID, string Content, int FReplyID, int FReplyUserID, string CommentType)
        {
            return _public.Comment(FWorkCircleID, FUserID, Content, FReplyID, FReplyUserID, CommentType);
        }

        /// <summary>
        /// The int result comes straight from bll, and Type is handed over unchanged.
        /// </summary>
        public int Collection(int FWorkCircleID, int FUserID, string Type)
        {
            return bll.Collection(FWorkCircleID, FUserID, Type);
        }

        /// <summary>
        /// Takes the same pair of viewing user and ThirdManID that QueryWorkCircle hands to
        /// QueryDynamic.
        /// </summary>
        public DataSet QueryMyIndexInfo(int FUserID, int ThirdManID)
        {
            return bll.QueryMyIndexInfo(FUserID, ThirdManID);
        }


        /// <summary>
        /// The argument order is user, work circle, then comment id, and the _public call keeps it.
        /// All three are ints, so a reorder would compile silently.
        /// </summary>
        public string DeleteComment(int FUserID, int FWorkCircleID, int FID)
        {
            return _public.DeleteComment(FUserID, FWorkCircleID, FID);
        }

        /// <summary>
        /// Type and pageindex go through unchanged. The DataSet layout for each Type is defined in
        /// bll.
        /// </summary>
        public DataSet QueryFansOrFollow(int FUserID, int QueryUserID, string Type, int pageindex)
        {
            return bll.QueryFansOrFollow(FUserID, QueryUserID, Type, pageindex);
        }


        /// <summary>
        /// Follow and unfollow share the (FUserID, FollowUserID) order. Swapping the arguments
        /// would compile and pass the two ids the other way round.
        /// </summary>
        public int DeleteFollow(int FUserID, int FollowUserID)
        {
            return bll.DeleteFollow(FUserID, FollowUserID);
        }

        /// <summary>
        /// Same id order as DeleteFollow. The int result is bll's own.
        /// </summary>
        public int AddFollow(int FUserID, int FollowUserID)
        {
            return bll.AddFollow(FUserID, FollowUserID);
        }

        /// <summary>
        /// The work-circle id arrives as a string, unlike the int id in QueryOneWorkCircle, and is
        /// passed to _public unparsed.
        /// </summary>
        public string DeleteWorkCircle(string FWorkCircleID, int FUserID)
        {
            return _public.DeleteWorkCircle(FWorkCircleID, FUserID);
        }

        public DataSet GetAtData()
        {
            return bll.GetAtData();
        }


        /// <summary>
        /// The whole QueryType array is passed as one argument. How an empty or null array behaves
        /// is up to the business layer.
        /// </summary>
        public DataSet Get_e_customer_SelectData(string[] QueryType)
        {
            return bll.Get_e_customer_SelectData(QueryType);
        }

        public DataSet GetAreaData()
        {
            return bll.GetAreaData();
        }

        /// <summary>
        /// Unlike QueryContactList and QuerySaleLeadList, the customer list uses a dedicated bll
        /// query rather than the generic GetListData, so Filter and the page arguments reach the
        /// business layer directly.
        /// </summary>
        public DataSet CustomerPageLoad(int FKuai, string Search, int FUserID, int Page, int Limit, string Filter)
        {
            return bll.CustomerPageLoad(FKuai, Search, FUserID, Page, Limit, Filter);
        }

        /// <summary>
        /// Declared as object, so the runtime type of the result depends on the business layer and
        /// on the action string.
        /// </summary>
        public object OperationOneCustomer(string action, string Data, int CustomerID, int FUserID, string FromPage)
        {
            return bll.OperationOneCustomer(action, Data, CustomerID, FUserID, FromPage);
        }

        /// <summary>
        /// Goes through this class's own GetOneData operation with the CRM_Customer bill key cast
        /// to its int value. It therefore returns exactly what a client calling GetOneData with
        /// that number would get.
        /// </summary>
        public DataSet QueryOneCustomer(int CustomerID)
        {
            return GetOneData((int)EnumBillKey.CRM_Customer, CustomerID);
        }

        /// <summary>
        /// The Condition array is forwarded whole to bll.
        /// </summary>
        public DataSet QueryAssistName(string[] Condition)
        {
            return bll.QueryAssistName(Condition);
        }

        /// <summary>
        /// A separate bll query for contacts without an owner, with its own Search, Page, Limit and
        /// Filter order.
        /// </summary>
        public DataSet QueryNoOwnerContact(string Search, int Page, int Limit, string Filter)
        {
            return bll.QueryNoOwnerContact(Search, Page, Limit, Filter);
        }

        /// <summary>
        /// Maps onto GetListData with the CRM_CustContact bill key. User fills the user slot, FKuai
        /// the solution/sea-group slot and Search the keyword, and ordering is fixed to FEntryID
        /// descending.
        /// </summary>
        public DataSet QueryContactList(int FKuai, string Search, int Page, int Limit, string Filter, int CustomerID, int User)
        {
            return GetListData((int)EnumBillKey.CRM_CustContact, User, Page, Limit, FKuai, Search, "FEntryID", "desc");
        }

        /// <summary>
        /// Same GetOneData path as QueryOneCustomer, keyed by the contact's FEntryID under
        /// CRM_CustContact.
        /// </summary>
        public DataSet QueryOneContact(int FEntryID)
        {
            return GetOneData((int)EnumBillKey.CRM_CustContact, FEntryID);
        }

        /// <summary>
        /// The action string selects the operation inside bll. Data is passed as the raw string the
        /// client sent.
        /// </summary>
        public string OperationOneContact(string _action, int ContactID, int FUserID, string Data)
        {
            return bll.OperationOneContact(_action, ContactID, FUserID, Data);
        }

        /// <summary>
        /// The contact id is a string here, unlike the int in QueryOneContact, and is handed to bll
        /// unparsed.
        /// </summary>
        public string DeleteContact(string ContactID, int FUserID)
        {
            return bll.DeleteContact(ContactID, FUserID);
        }

        /// <summary>
        /// IsSaveTeam is a string flag while JudgeJurisdiction is a bool. Both go to bll exactly as
        /// received.
        /// </summary>
        public string ReplacContactToUser(string Contact, int ActionUser, int FToUserID, string IsSaveTeam, bool JudgeJurisdiction)
        {
            return bll.ReplacContactToUser(Contact, ActionUser, FToUserID, IsSaveTeam, JudgeJurisdiction);
        }

        /// <summary>
        /// Uses GetListData with the numeric bill id 55 written directly rather than an EnumBillKey
        /// member, ordered by FID descending. FKuai again fills the solution/sea-group slot and
        /// FUserID the user slot.
        /// </summary>
        public DataSet QuerySeaList(int FKuai, string Search, int Page, int Limit, string Filter, int FUserID)
        {
            return GetListData(55, FUserID, Page, Limit, FKuai, Search, "FID", "desc");
        }

        /// <summary>
        /// Single sea lookup through GetOneData with the CRM_CustomerSea bill key.
        /// </summary>
        public DataSet QueryOneSea(int SeaID)
        {
            return GetOneData((int)EnumBillKey.CRM_CustomerSea, SeaID);
        }

        /// <summary>
        /// Like OperationOneCustomer, it returns object, so the result type is set by bll.
        /// </summary>
        public object OperationOneSea(string _action, int SeaID, int FUserID, string Data)
        {
            return bll.OperationOneSea(_action, SeaID, FUserID, Data);
        }

        /// <summary>
        /// The sea id arrives as a string and is passed on unparsed.
        /// </summary>
        public string DeleteCustomerSea(string SeaID, int FUserID)
        {
            return bll.DeleteCustomerSea(SeaID, FUserID);
        }

        /// <summary>
        /// Filter and Search come in the reverse order from CustomerPageLoad, and Sea replaces
        /// FKuai in first position. Keep the positions aligned when editing, since the string
        /// arguments swap without a compile error.
        /// </summary>
        public DataSet QueryCustomerSeaList(int Sea, int FUserID, int Page, int Limit, string Filter, string Search)
        {
            return bll.QueryCustomerSeaList(Sea, FUserID, Page, Limit, Filter, Search);
        }

        public DataSet QueryCustomerSeaName()
        {
            return bll.QueryCustomerSeaName();
        }

        /// <summary>
        /// The customer id string and the acting user go to bll. Its string result is returned
        /// unchanged.
        /// </summary>
        public string ReceiveCustomer(string CustomerID, int FUserID)
        {
            return bll.ReceiveCustomer(CustomerID, FUserID);
        }

        /// <summary>
        /// Reason is passed as free text alongside the id string.
        /// </summary>
        public string ReturnCustomer(string CustomerID, int FUserID, string Reason)
        {
            return bll.ReturnCustomer(CustomerID, FUserID, Reason);
        }

        /// <summary>
        /// FUserID and ActionUser are both ints, and the bll call keeps this order.
        /// </summary>
        public string DistributionCustomer(string CustomerID, int FUserID, int ActionUser)
        {
            return bll.DistributionCustomer(CustomerID, FUserID, ActionUser);
        }

        /// <summary>
        /// TransferCustomerSea is the target sea's int id, passed after the acting user.
        /// </summary>
        public string TransferCustomer(string CustomerID, int ActionUser, int TransferCustomerSea)
        {
            return bll.TransferCustomer(CustomerID, ActionUser, TransferCustomerSea);
        }

        /// <summary>
        /// Five string flags follow the ids, and because they are all strings, their positions must
        /// stay aligned with bll's signature. The returned dictionary is built entirely by the
        /// business layer.
        /// </summary>
        public Dictionary<string, string> ReplaceCustomerToUser(string CustomerID, int ActionUser, int FToUserID, string IsSaveTeam, string IsContainContact, string IsSaveContactTeam, string IsContainSaleLead, string IsSaveSaleLeadTeam)
        {
            return bll.ReplaceCustomerToUser(CustomerID, ActionUser, FToUserID, IsSaveTeam, IsContainContact, IsSaveContactTeam, IsContainSaleLead, IsSaveSaleLeadTeam);
        }

        /// <summary>
        /// A customer-specific work-circle page from bll, separate from the QueryDynamic path used
        /// by QueryWorkCircle.
        /// </summary>
        public DataSet QueryCustomerWorkCircle(int CustomerID, int pageIndex)
        {
            return bll.QueryCustomerWorkCircle(CustomerID, pageIndex);
        }

        /// <summary>
        /// Routed to _public. ExcludeUser is a string and FCompany an int, both passed as given.
        /// </summary>
        public DataSet QueryUsersList(int Page, int Limit, string Filter, string Search, string ExcludeUser, int FCompany)
        {
            return _public.QueryUsersList(Page, Limit, Filter, Search, ExcludeUser, FCompany);
        }

        /// <summary>
        /// The sale-lead sea list comes from its own bll query, whereas QuerySeaList for customer
        /// seas uses GetListData.
        /// </summary>
        public DataSet QuerySaleLeadSeaList(int FKuai, string Search, int Page, int Limit, string Filter, int FUser)
        {
            return bll.QuerySaleLeadSeaList(FKuai, Search, Page, Limit, Filter, FUser);
        }

        /// <summary>
        /// Single lookup through GetOneData with the CRM_SaleLeadSea bill key.
        /// </summary>
        public DataSet QueryOneSaleLeadSea(int LeadID)
        {
            return GetOneData((int)EnumBillKey.CRM_SaleLeadSea, LeadID);
        }

        public string OperationOneSaleLeadSea(string _action, int LeadID, int FUserID, string Data)
        {
            return bll.OperationOneSaleLeadSea(_action, LeadID, FUserID, Data);
        }

        /// <summary>
        /// The lead-sea id is a string passed on unparsed.
        /// </summary>
        public string DeleteSaleLeadSea(string SeaID, int FUser)
        {
            return bll.DeleteSaleLeadSea(SeaID, FUser);
        }

        /// <summary>
        /// Routed through GetListData with CRM_SaleLead, ordered by FID descending. FKuai fills the
        /// solution/sea-group slot and Search the keyword.
        /// </summary>
        public DataSet QuerySaleLeadList(int FKuai, string Search, int FUserID, int Page, int Limit, string Filter)
        {
            return GetListData((int)EnumBillKey.CRM_SaleLead, FUserID, Page, Limit, FKuai, Search, "FID", "desc");
        }

        /// <summary>
        /// Single lookup through GetOneData with the CRM_SaleLead bill key.
        /// </summary>
        public DataSet QueryOneSaleLead(int LeadID)
        {
            return GetOneData((int)EnumBillKey.CRM_SaleLead, LeadID);
        }

        /// <summary>
        /// Takes an extra FormPage string that the customer, contact and sea variants lack.
        /// </summary>
        public string OperationOneSaleLead(string _action, int LeadID, int FUserID, string Data, string FormPage)
        {
            return bll.OperationOneSaleLead(_action, LeadID, FUserID, Data, FormPage);
        }

        public string DeleteSaleLead(string LeadID, int FUser)
        {
            return bll.DeleteSaleLead(LeadID, FUser);
        }

        /// <summary>
        /// Same argument order as QueryCustomerSeaList: sea, user, page, limit, filter, then
        /// search.
        /// </summary>
        public DataSet QuerySaleLeadSeaLeadList(int Sea, int FUserID, int Page, int Limit, string Filter, string Search)
        {
            return bll.QuerySaleLeadSeaLeadList(Sea, FUserID, Page, Limit, Filter, Search);
        }

        public DataSet QuerySaleLeadSeaLeadName()
        {
            return bll.QuerySaleLeadSeaLeadName();
        }

        /// <summary>
        /// Returns a DataSet, whereas ReceiveCustomer returns a string.
        /// </summary>
        public DataSet ReceiveSaleLead(string LeadID, int FUserID)
        {
            return bll.ReceiveSaleLead(LeadID, FUserID);
        }

        public string ReturnSaleLead(string LeadID, int FUserID, string Reason)
        {
            return bll.ReturnSaleLead(LeadID, FUserID, Reason);
        }

        /// <summary>
        /// Same (FUserID, ActionUser) order as DistributionCustomer.
        /// </summary>
        public string DistributionSaleLead(string LeadID, int FUserID, int ActionUser)
        {
            return bll.DistributionSaleLead(LeadID, FUserID, ActionUser);
        }

        /// <summary>
        /// TransferSaleSea is the target sea id.
        /// </summary>
        public string TransferSaleLead(string LeadID, int ActionUser, int TransferSaleSea)
        {
            return bll.TransferSaleLead(LeadID, ActionUser, TransferSaleSea);
        }

        /// <summary>
        /// Takes the same flag pair as ReplacContactToUser: a string IsSaveTeam and a bool
        /// JudgeJurisdiction.
        /// </summary>
        public string ReplacSaleLeadToUser(string LeadID, int ActionUser, int FToUserID, string IsSaveTeam, bool JudgeJurisdiction)
        {
            return bll.ReplacSaleLeadToUser(LeadID, ActionUser, FToUserID, IsSaveTeam, JudgeJurisdiction);
        }

        public DataSet GetTransferSeaInfo(string Type)
        {
            return bll.GetTransferSeaInfo(Type);
        }

        /// <summary>
        /// Returns object, whose runtime type is set by bll.
        /// </summary>
        public object TransformationSaleLead(string Data, int FUserID, int Sale)
        {
            return bll.TransformationSaleLead(Data, FUserID, Sale);
        }

        /// <summary>
        /// Team lookups take an int id for customers, leads and contacts alike.
        /// </summary>
        public DataSet QueryCustomerTeam(int CustomerID)
        {
            return bll.QueryCustomerTeam(CustomerID);
        }

        public DataSet QuerySaleLeadTeam(int Sale)
        {
            return bll.QuerySaleLeadTeam(Sale);
        }

        public DataSet QueryContactTeam(int EntryID)
        {
            return bll.QueryContactTeam(EntryID);
        }

        /// <summary>
        /// Member, Contact and SaleLead are strings handed over as received.
        /// </summary>
        public string RemoveCustomerTeamMember(int CustomerID, string Member, int UserID, string Contact, string SaleLead)
        {
            return bll.RemoveCustomerTeamMember(CustomerID, Member, UserID, Contact, SaleLead);
        }

        /// <summary>
        /// The contact id is a string here and is paired with a bool permission flag.
        /// </summary>
        public string RemoveContactTeamMember(string EntryID, string Member, int UserID, bool JudgeJurisdiction)
        {
            return bll.RemoveContactTeamMember(EntryID, Member, UserID, JudgeJurisdiction);
        }

        /// <summary>
        /// The lead id is an int, while the member to remove is a string.
        /// </summary>
        public string RemoveSaleLeadTeamMember(int Sale, string TeamUserID, int UserID, bool JudgeJurisdiction)
        {
            return bll.RemoveSaleLeadTeamMember(Sale, TeamUserID, UserID, JudgeJurisdiction);
        }

        /// <summary>
        /// Customer, contact and lead each get their own assign-authority int, so the string/int
        /// pairs must stay in this order. The dictionary result comes from bll.
        /// </summary>
        public Dictionary<string, string> AddCustomerTeamMember(string Member, int ActionUser, int CustomerID, int AssignAuthority, string Contact, int ContactAssignAuthority, string SaleLead, int SaleLeadAssignAuthority)
        {
            return bll.AddCustomerTeamMember(Member, ActionUser, CustomerID, AssignAuthority, Contact, ContactAssignAuthority, SaleLead, SaleLeadAssignAuthority);
        }

        /// <summary>
        /// Same permission-flag pattern as AddSaleLeadTeamMember, except that the contact id is a
        /// string.
        /// </summary>
        public string AddContactTeamMember(string Member, int ActionUser, string EntryID, int AssignAuthority, bool JudgeJurisdiction)
        {
            return bll.AddContactTeamMember(Member, ActionUser, EntryID, AssignAuthority, JudgeJurisdiction);
        }

        public string AddSaleLeadTeamMember(string Member, int ActionUser, int LeadID, int AssignAuthority, bool JudgeJurisdiction)
        {
            return bll.AddSaleLeadTeamMember(Member, ActionUser, LeadID, AssignAuthority, JudgeJurisdiction);
        }

        /// <summary>
        /// ID is a string and QueryType selects the kind of record. Both are passed through as
        /// given.
        /// </summary>
        public DataSet QueryActionJurisdiction(string ID, int ActionUser, string QueryType)
        {
            return bll.QueryActionJurisdiction(ID, ActionUser, QueryType);
        }

        public bool QueryIsAdministrators(int User)
        {
            return bll.QueryIsAdministrators(User);
        }

        public int QueryAdministratorsID()
        {
            return bll.QueryAdministratorsID();
        }

        /// <summary>
        /// The three discard operations each take a string id and a user and return bll's string.
        /// </summary>
        public string DiscardCustomer(string CustomerID, int FUser)
        {
            return bll.DiscardCustomer(CustomerID, FUser);
        }

        public string DiscardSaleLead(string LeadID, int FUser)
        {
            return bll.DiscardSaleLead(LeadID, FUser);
        }

        public string DiscardContact(string ContactID, int FUser)
        {
            return bll.DiscardContact(ContactID, FUser);
        }

        /// <summary>
        /// Routed to bll, whereas publishing goes through _public. The string result is not
        /// converted to "OK" or "Fail".
        /// </summary>
        public string FForwardWorkCircle(int FUserID, int FWorkCircleID, string Content, int OpenType)
        {
            return bll.FForwardWorkCircle(FUserID, FWorkCircleID, Content, OpenType);
        }

        public DataSet QureUserMenu(int FUserID)
        {
            return bll.QureUserMenu(FUserID);
        }

        /// <summary>
        /// Returns a string for one user and one bill id, unlike QureUserMenu's DataSet.
        /// </summary>
        public string QureUserMenuButton(int FUserID, int FBillID)
        {
            return bll.QureUserMenuButton(FUserID, FBillID);
        }

        /// <summary>
        /// Works from table names passed as strings. Compare IsBanAndButtonPower, which works from
        /// a bill id.
        /// </summary>
        public string IsBanAndPower(string FTableName, string TeamTableName, int FUserID, string ID)
        {
            return bll.IsBanAndPower(FTableName, TeamTableName, FUserID, ID);
        }

        public DataSet QueryToDeptList(string FUserID)
        {
            return _public.QueryToDeptList(FUserID);
        }

        public DataSet QueryDeptList(string FUserID)
        {
            return _public.QueryDeptList(FUserID);
        }

        /// <summary>
        /// Generic list operation, also called by QueryContactList, QuerySeaList and
        /// QuerySaleLeadList with fixed bill ids and sort orders. Changing its parameters affects
        /// those wrappers as well as direct clients.
        /// </summary>
        public DataSet GetListData(int FBillId, int FUserID, int FPage, int FLimit, int FSolutionSeaGroupID, string FKeyWord, string FOrderField, string FAscDesc)
        {
            return _public.GetListData(FBillId, FUserID, FPage, FLimit, FSolutionSeaGroupID, FKeyWord, FOrderField, FAscDesc);
        }

        /// <summary>
        /// Generic single-record operation used by QueryOneCustomer, QueryOneContact, QueryOneSea,
        /// QueryOneSaleLeadSea and QueryOneSaleLead.
        /// </summary>
        public DataSet GetOneData(int FBillID, int FID)
        {
            return _public.GetOneData(FBillID, FID);
        }

        public DataSet GetBillField(int FBillID)
        {
            return _public.GetBillField(FBillID);
        }

        /// <summary>
        /// Returns a DataTable, while GetBillField returns a DataSet for the same bill id.
        /// </summary>
        public DataTable GetMergeBillField(int FBillID)
        {
            return _public.GetMergeBillField(FBillID);
        }

        public DataSet GetSeaGroup(int FBillID, int FUserID)
        {
            return _public.GetSeaGroup(FBillID, FUserID);
        }

        /// <summary>
        /// Same parameter list as Sea_ButtonMethod. The two differ only in which _public method
        /// handles the action.
        /// </summary>
        public string ButtonMethod(int FBillID, string _action, int FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            return _public.ButtonMethod(FBillID, _action, FUserID, FIDs, JsonData, FDeptID, FToDeptID);
        }

        /// <summary>
        /// The sea counterpart of ButtonMethod, with identical arguments.
        /// </summary>
        public string Sea_ButtonMethod(int FBillID, string _action, int FUserID, string FIDs, string JsonData, int FDeptID, int FToDeptID)
        {
            return _public.Sea_ButtonMethod(FBillID, _action, FUserID, FIDs, JsonData, FDeptID, FToDeptID);
        }

        /// <summary>
        /// Also called inside IsBanAndButtonPower as its first stage.
        /// </summary>
        public string IsBanStatus(int FBillID, string FIDs)
        {
            return _public.IsBanStatus(FBillID, FIDs);
        }

        /// <summary>
        /// A two-stage check that returns the first message other than "OK", or "OK" when both
        /// stages pass.
        /// </summary>
        public string IsBanAndButtonPower(int FBillID, int FUserID, string FIDs, string Type)
        {
            // Delete requests skip the ban-status check. The comparison is an exact ordinal match,
            // so "fdelete" or a null Type still runs IsBanStatus. For example, Type "FEdit" on a
            // banned record returns the ban message here, and the permission check never runs.
            var banStr = (Type == "FDelete") ? "OK" : _public.IsBanStatus(FBillID, FIDs);
            if (banStr != "OK")
            {
                return banStr;
            }
            // Runs only after the ban stage passed or was skipped. Its message is returned as is
            // when it is not exactly "OK".
            var powerStr = _public.Is_QEDT_PowerStatus(FBillID, FUserID, Type, FIDs);
            if (powerStr != "OK")
            {
                return powerStr;
            }
            // Reached only when both stages reported exactly "OK".
            return "OK";
        }

        public DataSet GetOneCustContactList(int FCustID, int PageIndex, int Limit)
        {
            return _public.GetOneCustContactList(FCustID, PageIndex, Limit);
        }

        /// <summary>
        /// Takes int ids and page arguments. Compare OperationLogList, which takes the object id as
        /// a string.
        /// </summary>
        public DataSet GetOperationLog(int FBillID, int FID, int FPage, int FLimit)
        {
            return _public.GetOperationLog(FBillID, FID, FPage, FLimit);
        }


        public DataSet QueryOpenType(int FUserID)
        {
            return bll.QueryOpenType(FUserID);
        }

        public DataSet GetUserGroupTreeData(string DataType)
        {
            return bll.GetUserGroupTreeData(DataType);
        }

        public DataSet QueryCustOrg(string CustomerID)
        {
            return bll.QueryCustOrg(CustomerID);
        }

        /// <summary>
        /// The QueryOneBigCustomer family below all take a customer id and return bll's DataSet
        /// unchanged.
        /// </summary>
        public DataSet QueryOneBigCustomer(int CustomerID)
        {
            return bll.QueryOneBigCustomer(CustomerID);
        }

        public DataSet QueryOneBigCustomer_rank(int CustomerID)
        {
            return bll.QueryOneBigCustomer_rank(CustomerID);
        }

        public DataSet QueryWOTTeamMembers(int CustomerID)
        {
            return bll.QueryWOTTeamMembers(CustomerID);
        }

        /// <summary>
        /// bytheway and key pass through as strings, with FUserID last.
        /// </summary>
        public DataSet Querychannelrecord(int CustomerID, string bytheway, string key,int FUserID)
        {
            return bll.Querychannelrecord(CustomerID, bytheway, key,FUserID);
        }

        public DataSet QueryWOTprojectId(int CustomerID)
        {
            return bll.QueryWOTprojectId(CustomerID);
        }

        public DataSet QueryWOTDirector(int CustomerID)
        {
            return bll.QueryWOTDirector(CustomerID);
        }

        public DataSet Querychannelbrand(int CustomerID, string bytheway)
        {
            return bll.Querychannelbrand(CustomerID, bytheway);
        }

        public DataSet Querycluetable(int CustomerID, string bytheway, string key)
        {
            return bll.Querycluetable(CustomerID, bytheway, key);
        }

        /// <summary>
        /// Pages with page and limit after the keyword, and the user id last.
        /// </summary>
        public DataSet QuerytableSelect(int CustomerID, string bytheway, string keyword,int page,int limit,int FUserID)
        {
            return bll.QuerytableSelect(CustomerID, bytheway, keyword,page,limit,FUserID);
        }

        public DataSet Querychannelpeople(int CustomerID)
        {
            return bll.Querychannelpeople(CustomerID);
        }

        public DataSet GetRecordType()
        {
            return _public.GetRecordType();
        }

        public DataSet QueryOneActivityRecord(int FID, int FUserID)
        {
            return _public.QueryOneActivityRecord(FID, FUserID);
        }

        /// <summary>
        /// Eight arguments go to _public in the same order, with FID last.
        /// </summary>
        public DataSet GetNotServerCustomer(int FUserID, int FPage, int FLimit, int FSolutionID, string FKeyWord, string FOrderField, string FAscDesc, int FID)
        {
            return _public.GetNotServerCustomer(FUserID, FPage, FLimit, FSolutionID, FKeyWord, FOrderField, FAscDesc, FID);
        }

        public DataSet GetDealerReferencesList(int FPage, int FLimit, string FKeyWord, string FOrderField, string FAscDesc)
        {
            return _public.GetDealerReferencesList(FPage, FLimit, FKeyWord, FOrderField, FAscDesc);
        }

        /// <summary>
        /// The customer id is a long here, while most ids in this class are ints.
        /// </summary>
        public DataSet GetWorkServerList(int FUserID, int Page, int Limit, int Group, string KeyWord, string OrderField, string AscDesc, long FCustID)
        {
            return _public.GetWorkServerList(FUserID, Page, Limit, Group, KeyWord, OrderField, AscDesc, FCustID);
        }

        public DataSet GetOneWorkServerData(int FID, int FUserID)
        {
            return _public.GetOneWorkServerData(FID, FUserID);
        }

        /// <summary>
        /// ApplyID is a long, and Page is the only paging argument, with no limit passed.
        /// </summary>
        public DataSet GetCustomerList(int FUserID, string QueryPlatform, int Page, string Search, long ApplyID)
        {
            return _public.GetCustomerList(FUserID, QueryPlatform, Page, Search, ApplyID);
        }

        public DataSet GetWorkServerGoods(string QueryPlatform, int Page, string Search)
        {
            return _public.GetWorkServerGoods(QueryPlatform, Page, Search);
        }

        /// <summary>
        /// Data, image paths and product data arrive as strings, and any parsing happens in
        /// _public. FSubmit and SubmitType both pass through unchanged.
        /// </summary>
        public string SubmitWorkServer(string Data, string ImagePaths, string ProductData, string FSubmit, string SubmitType, int FID, int FUserID, string ServiceUser)
        {
            return _public.SubmitWorkServer(Data, ImagePaths, ProductData, FSubmit, SubmitType, FID, FUserID, ServiceUser);
        }

        /// <summary>
        /// The work-server id is a string, passed after the user.
        /// </summary>
        public string RemoveWorkServer(int FUserID, string FID)
        {
            return _public.RemoveWorkServer(FUserID, FID);
        }

        public DataSet QueryRepeatData(int FBillID, int FUserID, int Page, int Limit, string Search)
        {
            return _public.QueryRepeatData(FBillID, FUserID, Page, Limit, Search);
        }

        public DataSet OverallSearch(int FBillID, int FUserID, int Page, int Limit, string Search)
        {
            return _public.OverallSearch(FBillID, FUserID, Page, Limit, Search);
        }

        /// <summary>
        /// Page comes before Search and Limit last, an order that differs from the other list
        /// calls.
        /// </summary>
        public DataSet GetServerPlanList(int FID, int Page, string Search, int Limit)
        {
            return _public.GetServerPlanList(FID, Page, Search, Limit);
        }

        public DataTable GetOneServerPlan(int FID)
        {
            return _public.GetOneServerPlan(FID);
        }

        public string SubmitServerPlan(int FUserID, string ChageReqStatus, string Data, int FID, string SubmitType)
        {
            return _public.SubmitServerPlan(FUserID, ChageReqStatus, Data, FID, SubmitType);
        }

        /// <summary>
        /// FID and FWorkServiceID are strings here, while DeleteServerPlan takes FWorkServiceID as
        /// an int.
        /// </summary>
        public string ConfirmServerPlan(String FID, string FWorkServiceID, int FUserID)
        {
            return _public.ConfirmServerPlan(FID, FWorkServiceID, FUserID);
        }

        /// <summary>
        /// Same argument types and order as ConfirmServerPlan.
        /// </summary>
        public string CancelServerPlan(String FID, string FWorkServiceID, int FUserID)
        {
            return _public.CancelServerPlan(FID, FWorkServiceID, FUserID);
        }

        /// <summary>
        /// The user comes first, then the entry id string and the int work-service id.
        /// </summary>
        public string DeleteServerPlan(int FUserID, string FEntryID, int FWorkServiceID)
        {
            return _public.DeleteServerPlan(FUserID, FEntryID, FWorkServiceID);
        }

        public string SureWorkServer(int FUserID, int FID, string Type)
        {
            return _public.SureWorkServer(FUserID, FID, Type);
        }

        public string UpdateServiceType(int FUserID, int FID, string Type, string ServiceCompany, string ServiceUser)
        {
            return _public.UpdateServiceType(FUserID, FID, Type, ServiceCompany, ServiceUser);
        }

        /// <summary>
        /// Type is an int here but a string in UpdateServiceType.
        /// </summary>
        public string UpdateServiceDispatch(int FUserID, int FID, int Type, string Content, string ImagePaths)
        {
            return _public.UpdateServiceDispatch(FUserID, FID, Type, Content, ImagePaths);
        }

        public string ResetServiceDispatch(int FUserID, int FID, int Type)
        {
            return _public.ResetServiceDispatch(FUserID, FID, Type);
        }

        public DataSet GetServiceDispatch(int FID, int Type)
        {
            return _public.GetServiceDispatch(FID, Type);
        }

        public string StatementWorkServer(int FUserID, string FID)
        {
            return _public.StatementWorkServer(FUserID, FID);
        }

        public string IsHave_WorkServer_BtnJurisdiction(int FUserID, string FType)
        {
            return _public.IsHave_WorkServer_BtnJurisdiction(FUserID, FType);
        }

        /// <summary>
        /// The location point data is a raw string handed to _public.
        /// </summary>
        public string SubmitLocationPoint(string Data, int FUserID)
        {
            return _public.SubmitLocationPoint(Data, FUserID);
        }

        public string RemoveLocationPoint(string FID, int FUserID, int FObjectID, int FBillID)
        {
            return _public.RemoveLocationPoint(FID, FUserID, FObjectID, FBillID);
        }

        /// <summary>
        /// The Type string comes first, then the same id arguments as RemoveLocationPoint.
        /// </summary>
        public string BanLocationPoint(string Type, string FID, int FUserID, int FObjectID, int FBillID)
        {
            return _public.BanLocationPoint(Type, FID, FUserID, FObjectID, FBillID);
        }

        public DataSet GetLocationPointTable(int FID, int FBillID, int Page, int Limit)
        {
            return _public.GetLocationPointTable(FID, FBillID, Page, Limit);
        }

        public DataSet Comment_GetWorkServerData(int FID)
        {
            return _public.Comment_GetWorkServerData(FID);
        }

        public string SubmitWorkServerComment(int FWorkServerID, string Data, string ImagePaths)
        {
            return _public.SubmitWorkServerComment(FWorkServerID, Data, ImagePaths);
        }

        public string IsHaveButtomPower(int FUserID, int FBillID, string BtnName)
        {
            return _public.IsHaveButtomPower(FUserID, FBillID, BtnName);
        }

        /// <summary>
        /// The object id is a string. Compare GetOperationLog, which takes an int FID.
        /// </summary>
        public DataSet OperationLogList(int FBillID, string ObjectID, int Page, int Limit)
        {
            return _public.OperationLogList(FBillID, ObjectID, Page, Limit);
        }

        /// <summary>
        /// Nothing is returned, so a failure can reach the client only as an exception from
        /// _public.
        /// </summary>
        public void InsertLoginLog(int FUserID, string Data)
        {
            _public.InsertLoginLog(FUserID, Data);
        }


        public DataSet LoginLogList(int FUserID, int Page, int Limit)
        {
            return _public.LoginLogList(FUserID, Page, Limit);
        }

        public DataSet GetCompanyList()
        {
            return _public.GetCompanyList();
        }

        public DataSet GetCompanyUserList(int Page, int Limit, string Search, int FCompany)
        {
            return _public.GetCompanyUserList(Page, Limit, Search, FCompany);
        }

        /// <summary>
        /// The code id is a string checked against work server FID inside _public.
        /// </summary>
        public string WorkServerCodeEffective(int FID, string CodeID)
        {
            return _public.WorkServerCodeEffective(FID, CodeID);
        }

        public string InsertWorkServerCode(int FID, string CodeID, int FUserID)
        {
            return _public.InsertWorkServerCode(FID, CodeID, FUserID);
        }

        public DataTable QueryUserMultiDept(int FUserID)
        {
            return _public.QueryUserMultiDept(FUserID);
        }

        /// <summary>
        /// Touches no business object and no data and simply echoes the id. For example, 42 gives
        /// "bid:42".
        /// </summary>
        public string GetTest(int FBillID)
        {
            return "bid:" + FBillID;
        }

        /// <summary>
        /// FIDs is a string of ids passed on unparsed.
        /// </summary>
        public DataSet GetMergeData(int FBillId, int FUserID, string FIDs)
        {
            return _public.GetMergeData(FBillId, FUserID, FIDs);
        }

        public DataTable QueryUserDept(int FUserID)
        {
            return _public.QueryUserDept(FUserID);
        }

        public DataTable QueryOrgCompanyList(int FUserID)
        {
            return _public.QueryOrgCompanyList(FUserID);
        }

        /// <summary>
        /// The customer id is a long, with explicit sort field and direction.
        /// </summary>
        public DataSet QueryCustProductUsage(long FCustID, int Page, int Limit, string FOrderField, string FAscDesc)
        {
            return _public.QueryCustProductUsage(FCustID, Page, Limit, FOrderField, FAscDesc);
        }

        public DataTable GetCustProductModel()
        {
            return _public.GetCustProductModel();
        }

        public string SaveCustProductUsage(long FCustID, string JsonData, int FUserID)
        {
            return _public.SaveCustProductUsage(FCustID, JsonData, FUserID);
        }

        /// <summary>
        /// The only operation here that returns ApiResult, built by _public.
        /// </summary>
        public ApiResult GetBusinessData(string FUserID, string Search)
        {
            return _public.GetBusinessData(FUserID, Search);
        }

        public DataTable GetSystemBusinessData(string FUserID, string FCustName, string FObjectID, string FBusinessID, int FBillID)
        {
            return _public.GetSystemBusinessData(FUserID, FCustName, FObjectID, FBusinessID, FBillID);
        }

        /// <summary>
        /// FID and BusinessData are strings, and the DataTable result comes from _public.
        /// </summary>
        public DataTable InsterBusiness(string FID, string BusinessData, int FBillID)
        {
            return _public.InsterBusiness(FID, BusinessData, FBillID);
        }

        public DataSet GetChangeSaleData(string FID)
        {
            return _public.GetChangeSaleData(FID);
        }

        public string CheckedChangeSale(string FID)
        {
            return _public.CheckedChangeSale(FID);
        }

        public string SaleToContact(string FID, string FUserID)
        {
            return _public.SaleToContact(FID, FUserID);
        }

        /// <summary>
        /// Written with the fully qualified DataTable type but behaves like the other DataTable
        /// returns.
        /// </summary>
        public System.Data.DataTable RecentLogin(string FUserID)
        {
            return _public.RecentLogin(FUserID);
        }

        public string QuerySaleRepeatData(int FUserID, string FCompanyName, string FMobilePhone)
        {
            return _public.QuerySaleRepeatData(FUserID, FCompanyName, FMobilePhone);
        }

        /// <summary>
        /// The dates and sources arrive as strings and are parsed, if at all, by _public.
        /// </summary>
        public DataSet ClueSourceConversionAnalysisReport(string BeginDate, string EndDate, string FFroms)
        {

            return _public.ClueSourceConversionAnalysisReport(BeginDate, EndDate, FFroms);
        }

        public DataTable GetFilterProgramme(string FUserID, string FBillID)
        {
            return _public.GetFilterProgramme(FUserID, FBillID);
        }

        /// <summary>
        /// Returns nothing, so the client gets no confirmation apart from the absence of a fault.
        /// </summary>
        public void SaveFilterProgramme(string FUserID, string FBillID, string FFilterJson)
        {
            _public.SaveFilterProgramme(FUserID, FBillID, FFilterJson);
        }

        public string UpdateCustomerOpportunity(string FCustID, string FUserID, string FBusinessOpportunityID, string FBusinessOpportunityContactID)
        {
            return _public.UpdateCustomerOpportunity(FCustID, FUserID, FBusinessOpportunityID, FBusinessOpportunityContactID);
        }

        public DataSet AddCustDynamicReport(string BeginDate, string EndDate, string FilterID, string FUserID)
        {
            return _public.AddCustDynamicReport(BeginDate, EndDate, FilterID, FUserID);
        }

        public DataSet GetAllDeptData()
        {
            return _public.GetAllDeptData();
        }

        /// <summary>
        /// The seventh argument is fixed to the literal "FDate", so callers cannot choose it.
        /// NationalSalesStatistics and CompanySalesRanking pass the same literal.
        /// </summary>
        public DataSet DistributorSalesSummary(string FEmailOrgID, string FAreaTypeFiled, string FCustomer, string FSalesperson, string FYear, int FUserID)
        {
            return _public.DistributorSalesSummary(FEmailOrgID, FAreaTypeFiled, FCustomer, FSalesperson, FYear, FUserID, "FDate");
        }

        public DataSet DistributorSalesSummaryFilter()
        {
            return _public.DistributorSalesSummaryFilter();
        }

        /// <summary>
        /// Appends the same fixed "FDate" argument as DistributorSalesSummary.
        /// </summary>
        public DataSet NationalSalesStatistics(string FEmailOrgID, string FYear, string FSeries, int FUserID)
        {
            return _public.NationalSalesStatistics(FEmailOrgID, FYear, FSeries, FUserID, "FDate");
        }

        public DataTable GetOrgData()
        {
            return _public.GetOrgData();
        }

        public DataTable GetTeamRoleData()
        {
            return _public.GetTeamRoleData();
        }

        public DataTable GetOneTeamMember(string FBillID, string FID, string FUserID)
        {
            return _public.GetOneTeamMember(FBillID, FID, FUserID);
        }

        /// <summary>
        /// The JSON payload goes to _public as a string.
        /// </summary>
        public string SaveHMIAnalysis(int FUserID, string FID, string JsonData)
        {
            return _public.SaveHMIAnalysis(FUserID, FID, JsonData);
        }

        public string SaveHMIdata_rank(int FUserID, string FBigCustomerID, string JsonData)
        {
            return _public.SaveHMIdata_rank(FUserID, FBigCustomerID, JsonData);
        }

        /// <summary>
        /// Routed to bll rather than _public, unlike the two HMI saves above.
        /// </summary>
        public string channelformsave1(int FUserID, string FBigCustomerID, string JsonData, string operate,string key)
        {
            return bll.channelformsave1(FUserID, FBigCustomerID, JsonData, operate, key);
        }

        /// <summary>
        /// The only operation here that takes a structured list of dictionaries instead of a JSON
        /// string. It reaches bll without conversion.
        /// </summary>
        public string bigCustomeroperate(int FUserID, string FBigCustomerID, List<Dictionary<string, string>> JsonData, string operate,string key)
        {
            return bll.bigCustomeroperate(FUserID, FBigCustomerID, JsonData, operate, key);
        }

        public string struformsave1(int FUserID, string FBigCustomerID, string JsonData, string operate)
        {
            return bll.struformsave1(FUserID, FBigCustomerID, JsonData, operate);
        }

        public DataSet QueryStructure2(int FUserID)
        {
            return bll.QueryStructure2(FUserID);
        }

        public DataSet GetCustAreaFilter()
        {
            return _public.GetCustAreaFilter();
        }

        /// <summary>
        /// The two bool flags pass straight through to _public.
        /// </summary>
        public DataSet GetSeaTreeData(int FBillID, int FUserID,string QueryType,bool IsShowManageSuperior,bool IsGetAlonePowerSea)
        {
            return _public.GetSeaTreeData(FBillID, FUserID, QueryType, IsShowManageSuperior, IsGetAlonePowerSea);
        }

        /// <summary>
        /// ObjectIDs is a string of ids, the same as in GetSeaTreeData_Receive.
        /// </summary>
        public DataSet GetSeaTreeData_Transfer(int FBillID, int FUserID, string ObjectIDs)
        {
            return _public.GetSeaTreeData_Transfer(FBillID, FUserID, ObjectIDs);
        }

        public DataSet GetSeaTreeData_Receive(int FBillID, int FUserID, string ObjectIDs)
        {
            return _public.GetSeaTreeData_Receive(FBillID, FUserID, ObjectIDs);
        }

        public DataSet GetUserGroupTreeData_Sea(int FBillID, string FSeaID)
        {
            return _public.GetUserGroupTreeData_Sea(FBillID, FSeaID);
        }

        /// <summary>
        /// FIDs is passed unparsed alongside the bill id.
        /// </summary>
        public string CheckCustSeaTran(int FBillID, string FIDs)
        {
            return _public.CheckCustSeaTran(FBillID, FIDs);
        }

        /// <summary>
        /// Appends the same fixed "FDate" argument as the sales summary reports.
        /// </summary>
        public DataSet CompanySalesRanking(string FOrgID, string FEmailOrgID, string FDate, int FUserID)
        {
            return _public.CompanySalesRanking(FOrgID, FEmailOrgID, FDate, FUserID, "FDate");
        }

        /// <summary>
        /// The name and bill id go to _public, which returns the string verdict.
        /// </summary>
        public string SeaDuplicateNameJudge(string FName,int FBillID)
        {
            return _public.SeaDuplicateNameJudge(FName, FBillID);
        }

        public DataSet GetUserEmailOrgDate(int FUserID, int FReportBillID)
        {
            return _public.GetUserEmailOrgDate(FUserID, FReportBillID);
        }

        /// <summary>
        /// A search with page and limit only, and no user id.
        /// </summary>
        public DataSet RecordQuery(string Search, int Page, int Limit)
        {
            return _public.RecordQuery(Search, Page, Limit);
        }
    }
}
