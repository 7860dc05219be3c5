namespace EasyPay.Model.DAO.MsSql
{
    /// <summary>Bonus data; the attendance service creates it and calls nothing on it.</summary>
    public class Bonus : DaoBase
    {
    }
}
