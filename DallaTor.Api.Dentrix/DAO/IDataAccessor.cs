/*
 * Abstracts creating the database connection that DAO methods receive as their accessor.
 */
using System.Data;

namespace DallaTor.Dentrix.DAO
{
    public interface IDataAccessor
    {
        IDbConnection GenConnection();
    }
}
