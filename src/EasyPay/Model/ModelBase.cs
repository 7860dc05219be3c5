using System;
using System.Collections.Specialized;

namespace EasyPay.Model
{
    /// <summary>
    /// What every model answers with; a model overrides the requests (Load, Update, Create) it serves; a request it does not serve throws.
    /// </summary>
    public class ModelBase : IModel
    {
        public Enums.Result ResultType { get; set; }
        public object DataSource { get; set; }
        public string Message { get; set; }
        public string ExceptionMsg { get; set; }

        public virtual void Load(HybridDictionary hash) { throw new NotSupportedException(GetType().Name + " does not serve Load " + hash["Type"]); }
        public virtual void Update(HybridDictionary hash) { throw new NotSupportedException(GetType().Name + " does not serve Update " + hash["Type"]); }
        public virtual void Create(HybridDictionary hash) { throw new NotSupportedException(GetType().Name + " does not serve Create " + hash["Type"]); }

        /// <summary>Answers an error: the message as Message and ExceptionMsg, no data.</summary>
        protected void SetError(string message)
        {
            ResultType = Enums.Result.Error;
            Message = message;
            ExceptionMsg = message;
            DataSource = null;
        }
    }
}
