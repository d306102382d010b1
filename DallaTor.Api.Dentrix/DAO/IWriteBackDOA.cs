using DallaTor.Common.Data;

namespace DallaTor.Dentrix.DAO
{
    public interface IWriteBackDOA<T> where T : DataObjectBase, IBaseDAO<T>
    {
        bool WriteData(IDataAccessor accessor);
    }
}
