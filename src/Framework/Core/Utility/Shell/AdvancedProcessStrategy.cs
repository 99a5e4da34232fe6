using System.Net;

namespace QUAREVIA.Framework.Core.Utility.Shell
{
    /// <summary>
    /// Runs the process as the current user and uses the credentials of its start info for network access only:
    /// the process is started inside a <see cref="NetworkImpersonationContext"/> made from those credentials.
    /// </summary>
    class AdvancedProcessStrategy : StandardProcessStrategy
    {
        public override bool Start()
        {
            // The credential is built before the start info fields are cleared below. A second
            // Start finds them empty and starts without a network logon.
            var credential = new NetworkCredential(StartInfo.UserName, StartInfo.Password, StartInfo.Domain);
            using (new NetworkImpersonationContext(credential))
            {
                // The process itself runs locally as the current user.
                StartInfo.UserName = null;
                StartInfo.Password = null;
                StartInfo.Domain = null;
                return base.Start();
            }
        }
    }
}
