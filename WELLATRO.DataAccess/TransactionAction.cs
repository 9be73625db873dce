/*
 * Selects which kind of execution a TransactionSQL statement uses.
 */
namespace WELLATRO.DataAccess
{
    public enum TransactionAction
    {
        ExecuteNonQuery = 0,
        ExecuteDataset = 1,
        ExecuteDataRow = 2,
        ExecuteScalar = 3
    }

    
}
