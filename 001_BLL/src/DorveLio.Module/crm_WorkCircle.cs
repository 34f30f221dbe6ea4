/*
 * Plain data classes for work-circle posts and their related records. Each post carries its
 * comments, images, attachments and likes as lists, and comments nest their replies through the
 * same class. Every class has a parameterless constructor and settable properties, so
 * DataSetToIList can fill any of them from query results. Only crm_EnclosurePath is marked as a
 * data contract; the rest carry no serialization attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorveLio.Module
{
    /// <summary>
    /// 工作圈（动态），含评论、图片、附件、点赞
    /// </summary>
    public class crm_WorkCircle
    {
        /// <summary>
        /// When DataSetToIList finds the column missing or DBNull, int fields stay 0, so such a 0
        /// looks the same as a stored zero.
        /// </summary>
        public int FID { get; set; }
        public int FUserID { get; set; }
        public string FContent { get; set; }
        public string FShowObject { get; set; }
        /// <summary>
        /// A DBNull date column leaves this at DateTime.MinValue, because the type is not nullable.
        /// </summary>
        public DateTime FDateTime { get; set; }
        public int FLikeNum { get; set; }
        public int FForwardNum { get; set; }
        public int FIsForward { get; set; }
        public int FForwardID { get; set; }
        public string FFromPort { get; set; }
        public int FOpenType { get; set; }
        public int FType { get; set; }
        public int FVisitType { get; set; }
        /// <summary>
        /// DataSetToIList ignores the lowercase v because its column lookup ignores case, but JSON
        /// output keeps this exact spelling.
        /// </summary>
        public string FvisitObject { get; set; }
        /// <summary>
        /// Coordinates are kept as strings, so no numeric parsing or range check happens here.
        /// </summary>
        public string FLongitude { get; set; }
        public string FLatitude { get; set; }
        public string FAddress { get; set; }
        public string FNeeds { get; set; }
        public string FLocationPoint { get; set; }
        public string FName { get; set; }
        public string FHeadPortraitUrl { get; set; }
        public string FCustomerName { get; set; }
        public string FSaleleadName { get; set; }
        public string FForwardUserName { get; set; }
        public string FForwardContent { get; set; }
        public string FVisitTypeText { get; set; }
        public string FOpenTypeName { get; set; }
        public string FTypeName { get; set; }
        public string FVisitNumber { get; set; }
        public string FVisitName { get; set; }
        public string FDeptName { get; set; }
        /// <summary>
        /// DataSetToIList fills this and FForwardUserName from separately named columns, and
        /// neither copies the other. The same holds for ForwardContent and FForwardContent.
        /// </summary>
        public string ForwardUserName { get; set; }
        public string ForwardContent { get; set; }
        public int FIsLike { get; set; }
        public int IsCollection { get; set; }
        public int FCommentNum { get; set; }
        public int IsDelete { get; set; }
        /// <summary>
        /// These lists stay null until a caller assigns them, because nothing in the class creates
        /// them.
        /// </summary>
        public List<crm_WorkCircleComment> Comment { get; set; }
        public List<crm_ImagePath> ImagePaths { get; set; }
        public List<crm_ImagePath> ForwardImagePaths { get; set; }
        public List<crm_EnclosurePath> EnclosurePaths { get; set; }
        public List<crm_EnclosurePath> ForwardEnclosurePaths { get; set; }
        public List<crm_Like> Likes { get; set; }
    }

    /// <summary>
    /// 工作圈评论与回复
    /// </summary>
    public class crm_WorkCircleComment
    {
        public int FID { get; set; }
        public int FWorkCircleID { get; set; }
        public int FUserID { get; set; }
        public string FContent { get; set; }
        public DateTime FDateTime { get; set; }
        public int FReplyID { get; set; }
        public int FReplyUserID { get; set; }
        public string FName { get; set; }
        public string FReplyUserName { get; set; }
        public string FHeadPortraitUrlOne { get; set; }
        public string FHeadPortraitUrlTwo { get; set; }
        public int CanDelete { get; set; }
        /// <summary>
        /// Replies use the same type, so a reply can hold its own replies, and nothing here limits
        /// the depth.
        /// </summary>
        public List<crm_WorkCircleComment> Reply { get; set; }
    }

    /// <summary>
    /// 工作圈图片
    /// </summary>
    public class crm_ImagePath
    {
        public int FID { get; set; }
        public int FWorkCircleID { get; set; }
        public string FUrl { get; set; }
    }

    /// <summary>
    /// 工作圈附件
    /// </summary>
    [DataContract]
    public class crm_EnclosurePath
    {
        /// <summary>
        /// Every property carries DataMember. A property added without it would be left out by
        /// DataContractSerializer.
        /// </summary>
        [DataMember]
        public int FID { get; set; }
        [DataMember]
        public int FWorkCircleID { get; set; }
        [DataMember]
        public string FFileName { get; set; }
        [DataMember]
        public string FFileIcon { get; set; }
        [DataMember]
        public string FUrl { get; set; }
        [DataMember]
        public string FFileSize { get; set; }
    }

    /// <summary>
    /// 工作圈点赞
    /// </summary>
    public class crm_Like
    {
        public int FWorkCircleID { get; set; }
        public int FUserID { get; set; }
        public string FName { get; set; }
        public string FHeadPortraitUrl { get; set; }
    }

    /// <summary>
    /// 角色单据权限
    /// </summary>
    public class crm_RolePower
    {
        public int FBillID { get; set; }
        public int FQuery { get; set; }
        public int FEdit { get; set; }
        public int FDelete { get; set; }
        public int FTransfer { get; set; }
    }

    /// <summary>
    /// 微信 jscode2session 返回
    /// </summary>
    public class WxValidateUserResponse
    {
        /// <summary>
        /// The lowercase names match the JSON keys of the jscode2session reply. Because errcode is
        /// an int, a reply without that key reads as 0.
        /// </summary>
        public string openid { get; set; }
        public string session_key { get; set; }
        public int errcode { get; set; }
        public string errmsg { get; set; }
    }
}
