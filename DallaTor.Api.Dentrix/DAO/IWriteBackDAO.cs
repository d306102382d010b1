/*
 * Declares a write operation for types that are both data objects and IBaseDAO of themselves.
 */
using DallaTor.Common.Data;

namespace DallaTor.Dentrix.DAO
{
    public interface IWriteBackDAO<T> where T : DataObjectBase, IBaseDAO<T>
    {
        bool WriteData(IDataAccessor accessor);
    }
}
