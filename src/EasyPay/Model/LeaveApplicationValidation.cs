using System;
using System.Collections.Specialized;

namespace EasyPay.Model
{
    // Placeholder: filled by the issue that owns its jobs.
    public static class LeaveApplicationValidation
    {
        public static HybridDictionary ValidateLA(HybridDictionary hash)
        {
            throw new NotImplementedException("ValidateLA");
        }
    }
}
