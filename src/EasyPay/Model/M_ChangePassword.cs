using System.Collections.Specialized;
using System.Data;

namespace EasyPay.Model
{
    // Placeholder: filled by the issue that owns its jobs.
    public class M_ChangePassword : ModelBase
    {
    }
}
