/*
 * Tests for the registration check and for SetGlobalScale, which recommends a sheet size and must
 * leave no transaction open when cancelled.
 */
using Xunit;

namespace garsarex.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void CheckReg_refuses_without_the_licence_library()
        {
            string output = Cad.Run("CheckReg", "<Drawing/>");
            Assert.Contains("未注册", output);
        }

        [Fact]
        public void SetGlobalScale_recommends_a_sheet_size()
        {
            // A window picked from (0,0) to (1000,800) is expected to lead to an A0
            // recommendation.
            string output = Cad.Run("SetGlobalScale\n0,0\n1000,800", "<Drawing/>");
            Assert.Contains("A0", output);
        }

        [Fact]
        public void SetGlobalScale_cancelled_leaves_no_transaction_open()
        {
            // Cancels once at the first prompt and once after the first corner. Neither path may
            // leave a transaction open.
            Cad.Run("SetGlobalScale\n*Cancel*\nSetGlobalScale\n0,0\n*Cancel*", "<Drawing/>");
            Assert.Null(Cad.Db.TransactionManager.TopTransaction);
        }
    }
}
