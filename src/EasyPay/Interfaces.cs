using System.Collections.Specialized;
using System.Data;

namespace EasyPay.View
{
    /// <summary>A page that a controller renders to and notifies.</summary>
    public interface IView
    {
        void Initialize();
        void Notify(string strMessage, string excMessage, Enums.Result resultType, string errorCode);
        void RenderView(object obj);
    }
}

namespace EasyPay.Controller
{
    /// <summary>Runs a page's requests through its model.</summary>
    public interface IController
    {
        Model.IModel DataModel { get; set; }
        void Load(HybridDictionary hash);
    }
}

namespace EasyPay.Model
{
    /// <summary>A model: its request's "Type" says what to do; the answer is DataSource, ResultType and the messages.</summary>
    public interface IModel
    {
        void Load(HybridDictionary hash);
        void Update(HybridDictionary hash);
        void Create(HybridDictionary hash);
        Enums.Result ResultType { get; set; }
        object DataSource { get; set; }
        string Message { get; set; }
        string ExceptionMsg { get; set; }
    }
}

namespace EasyPay.Model.DAO
{
    /// <summary>A data access object: its request's "Type" (or "Sql") says what to run.</summary>
    public interface IDao
    {
        DataTable SelectData(HybridDictionary hash, out string error);
        DataSet SelectDataSet(HybridDictionary hash, out string error);
        object SelectObject(HybridDictionary hash, out string error);
        int InsertData(HybridDictionary hash, out string error);
        int UpdateData(HybridDictionary hash, out string error);
    }
}
