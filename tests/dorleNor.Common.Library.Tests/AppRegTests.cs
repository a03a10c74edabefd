using System.IO;
using System.Reflection;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    public class AppRegTests
    {
        [Fact]
        public void Main_UnsupportedVendor_AnswersFailedInstallResult()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "{\"devaddr\":\"127.0.0.1\",\"v\":7,\"Install\":true}");
            var output = new StringWriter();
            System.Console.SetOut(output);

            MethodInfo main = typeof(AppReg.models.InstallData).Assembly.EntryPoint;
            int rc = (int)main.Invoke(null, new object[] { new[] { path } });

            Assert.Equal(1, rc);
            Assert.Contains("\"Result\":false", output.ToString());
            Assert.Contains("LEXMARK", output.ToString());
        }
    }
}
