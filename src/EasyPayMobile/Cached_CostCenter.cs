/*
 * Holds a cost center id, its company id, and a filter column and filter id as settable integers.
 * It has only an empty constructor and no other behaviour.
 */
using System.Web;

/// <summary>
/// Summary description for Cached_CostCenter
/// </summary>
public class Cached_CostCenter
{
    #region Properties

    public int CostCenter_Id { get; set; }
    public int CompanyId { get; set; }
    public int CostCenter_FilterColumn { get; set; }
    public int CostCenter_FilterId { get; set; }

    #endregion Properties

    #region LifeCycle Method

    public Cached_CostCenter()
    {
    }

    #endregion LifeCycle Method

    #region Public Method



    #endregion Public Method
}
