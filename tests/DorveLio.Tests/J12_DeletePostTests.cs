/*
 * Checks that deleting a post also removes its images, comments, likes, favourites and messages,
 * and that only the post's author can do it. Busy builds a post with one of each attachment. Left
 * sums the matching rows over six tables, so a fresh Busy post counts 8 and a fully removed one
 * counts 0.
 */
using System;
using Xunit;

namespace DorveLio.Tests
{
    public class J12_DeletePostTests : FeedTest
    {
        /// <summary>A post of the user with an image, a comment, a like, a favourite and an @-message.</summary>
        int Busy(int user)
        {
            int post = Post(user, "动态", images: "https://x/file/a.jpg", at: Wang.ToString());
            Soap.Comment(post, Wang, "好", 0, 0, "评论");
            Soap.Fabulous(post, Wang);
            Soap.Collection(post, Wang, "Add");
            return post;
        }

        int Left(int post) => Convert.ToInt32(Sql(@"select (select count(1) from crm_WorkCircle where FID=@p0)+(select count(1) from crm_ImagePath where FWorkCircleID=@p0)
            +(select count(1) from crm_WorkCircleComment where FWorkCircleID=@p0)+(select count(1) from crm_Like where FWorkCircleID=@p0)
            +(select count(1) from crm_Collection where FWorkCircleID=@p0)+(select count(1) from crm_Message where FWorkCircleID=@p0)", post).Rows[0][0]);

        [Fact]
        public void AuthorsDeleteTheirPostsWithEverythingAttachedOthersPostsStay()
        {
            int a = Busy(Zhang), b = Busy(Zhang), c = Busy(Zhang), other = Busy(Li);
            Assert.Equal(8, Left(a));

            // The id list is comma-separated; an id of another user's post is skipped and the call
            // still answers OK.
            Assert.Equal("OK", Soap.DeleteWorkCircle(a + "," + b + "," + other, Zhang));
            Assert.Equal(new[] { 0, 0, 8 }, new[] { Left(a), Left(b), Left(other) });
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"OK\"}", Api.DeleteWorkCircle(c.ToString(), Zhang));
            Assert.Equal(0, Left(c));
            // A non-numeric entry does not make the call fail, and the other user's post stays
            // untouched.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":\"OK\"}", Api.DeleteWorkCircle("x," + other, Zhang));
            Assert.Equal(8, Left(other));
        }

        [Fact]
        public void DeleteOnePostRemovesItsCommentsLikesAndImagesOnlyForTheAuthor()
        {
            int post = Busy(Zhang);
            // A non-author gets Result 0 and nothing changes; the author gets 8, the same figure
            // Left counted before deletion.
            Assert.Equal("{\"Code\":\"ok\",\"Result\":0}", Api.DeleteOneWorkCircle(post, Li));
            Assert.Equal(8, Left(post));
            Assert.Equal("{\"Code\":\"ok\",\"Result\":8}", Api.DeleteOneWorkCircle(post, Zhang));
            Assert.Equal(0, Left(post));
        }
    }
}
