using System;
using System.Collections.Specialized;

namespace EasyPay.Model
{
    /// <summary>
    /// What every model answers with; a model overrides the requests (Load, Update, Create) it serves.
    /// </summary>
    public class ModelBase : IModel
    {
        public Enums.Result ResultType { get; set; }
        public object DataSource { get; set; }
        public string Message { get; set; }
        public string ExceptionMsg { get; set; }

        public virtual void Load(HybridDictionary hash) { throw new NotImplementedException(GetType().Name + " Load " + hash["Type"]); }
        public virtual void Update(HybridDictionary hash) { throw new NotImplementedException(GetType().Name + " Update " + hash["Type"]); }
        public virtual void Create(HybridDictionary hash) { throw new NotImplementedException(GetType().Name + " Create " + hash["Type"]); }
    }
}
