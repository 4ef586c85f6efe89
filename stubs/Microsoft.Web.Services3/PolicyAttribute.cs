// Stands in for Microsoft.Web.Services3.PolicyAttribute (WSE 3.0): names a policy and does nothing;
// the admin sites' services run in process, where no message policy applies.
using System;

namespace Microsoft.Web.Services3
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PolicyAttribute : Attribute
    {
        public PolicyAttribute(string policyName)
        {
        }
    }
}
