using DallaTor.Common.Data;
using System.Collections.Generic;

namespace DallaTor.Dentrix.DAO
{
    /// <summary>
    /// The converter treats Practice as resource 0, which needs no map entry. Room and Provider
    /// must be mapped.
    /// </summary>
    public enum EScheduleType
    {
        Practice = 0,
        Provider,
        Room
    }

    public interface IBaseDAO<T> where T : DataObjectBase
    {
        List<int> ExecuteIdentityOnlySelect(IDataAccessor accessor);

        List<T> ReadAllObjects(IDataAccessor accessor, System.DateTime lastSyncDate);

        /// <summary>
        /// Set of identity fields denotes a unique identifier for an object
        /// The list passed in contains these unique identifiers.  
        /// MUST be sorted by token --> identityfield sets
        /// </summary>
        List<T> ReadObjectsById(IDataAccessor accessor, List<int> idList);

        /// <summary>
        /// Override for DAOs that do not implement Delete, or Trash/AllTrash Op Codes
        /// </summary>
        bool SupportDeletes();
    }
}
