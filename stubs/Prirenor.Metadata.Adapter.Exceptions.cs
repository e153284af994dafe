// Stand-in for the missing product library Prirenor.Metadata.Adapter.Exceptions: the error of a
// post-deployment that cannot run on the catalog given.
using System;

namespace Prirenor.Metadata.Adapter.Exceptions
{
    public partial class PostDeploymentException : Exception
    {
        public PostDeploymentException(string message) : base(message)
        {
        }
    }
}
