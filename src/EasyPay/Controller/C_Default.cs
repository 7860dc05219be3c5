using System.Collections.Specialized;
using EasyPay.Model;
using EasyPay.View;

namespace EasyPay.Controller
{
    /// <summary>
    /// Controller of the login page: runs the page's request through its model, then renders the answer
    /// (a successful login as "FetchMenu") or notifies the page of the error.
    /// </summary>
    public class C_Default : IController
    {
        private readonly IView view;

        public C_Default(IView view)
        {
            this.view = view;
        }

        public IModel DataModel { get; set; }

        public void Load(HybridDictionary hash)
        {
            hash["WithSession"] = true;
            DataModel.Load(hash);
            if (DataModel.ResultType != Enums.Result.Success)
            {
                view.Notify(DataModel.Message, DataModel.ExceptionMsg, Enums.Result.Error, "");
                return;
            }
            string type = Conversion.C.Str(hash["Type"]);
            if (type == "CheckLogIn" || type == "GetCompanyDataSuper")
                hash["Type"] = "FetchMenu";
            view.RenderView(hash);
        }
    }
}
