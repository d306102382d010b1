/*
 * Loads procedure codes, each either a plain code or a multi-code that links up to eight other
 * code ids, and holds the full list in a static cache. ReadAllObjects fills the cache on its first
 * call only. ResolveProcedureCodeData expands an id into plain AdaCode values, recursing through
 * multi-codes, and returns an empty list until the cache is filled. Time-based and range queries
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DallaTor.Common.Data;
using DallaTor.Common.Interfaces;
using DallaTor.Dentrix.DataObject;
using DallaTor.Logging;

namespace DallaTor.Dentrix.DAO
{
   public class ProcedureCodeDao: BaseDAO<DentrixProcedureCode>, IDataQueryable
   {
      public const string QueryBase = @"
select
   proccodeid,
   adacode,
   multicode,
   multinumofcodes,
   multicode1id,
   multicode2id,
   multicode3id,
   multicode4id,
   multicode5id,
   multicode6id,
   multicode7id,
   multicode8id 
from
   admin.proccode
";

      public override string RowIdentifierColumnName
      {
         get { return "proccodeid"; }
      }

      public override string TableName
      {
         get { return "admin.proccode"; }
      }

      public override string GenerateBaseCommand()
      {
         return QueryBase;
      }

      public ProcedureCodeDao(IConfigurationLoader loader)
         : base(loader)
      {
      }

      public override DentrixProcedureCode PopulateFromReader(IDataReader dbReader)
      {
         DentrixProcedureCode retv = new DentrixProcedureCode();
         retv.IsMultiCode = Convert.ToBoolean(dbReader["multicode"]);
         retv.ProcedureCodeId = Convert.ToInt32(dbReader["proccodeid"]);
         retv.AdaCode = Convert.ToString(dbReader["adacode"]).Trim();
         retv.MultiCodeLinkCount = Convert.ToInt32(dbReader["multinumofcodes"]);
         // Only the first MultiCodeLinkCount slots count, and zero ids are skipped. For example, a
         // count of 2 with slots 10, 0, 30 keeps just 10: slot 2 is zero and slot 3 is past the
         // count.
         for (int i = 1; i <= 8; i++)
         {
            string colName = string.Format("multicode{0}id", i);
            int colVal = Convert.ToInt32(dbReader[colName]);
            if (colVal != 0 && i <= retv.MultiCodeLinkCount)
               retv.MultiCodeIds.Add(colVal);
         }
         return retv;
      }

      /// <summary>
      /// Static, so every instance shares one list; nothing here refreshes or clears it.
      /// </summary>
      public static List<DentrixProcedureCode> _procedureCodeCache;
      public override List<DentrixProcedureCode> ReadAllObjects(IDataAccessor accessor, DateTime lastSyncDate)
      {
         // accessor and lastSyncDate matter only on the first call. Later calls return the same
         // list instance whatever arguments they pass.
         if (_procedureCodeCache == null)
            _procedureCodeCache = base.ReadAllObjects(accessor, lastSyncDate);

         return _procedureCodeCache;
      }

      internal static IEnumerable<string> ResolveProcedureCodeData(int codeId)
      {
         List<string> retv = new List<string>();
         if(_procedureCodeCache != null)
         {
            // Takes the first code with a matching id; an unknown id adds nothing.
            var proccode = _procedureCodeCache.Where(pc => pc.ProcedureCodeId == codeId).FirstOrDefault();
            if(proccode != null)
            {
               // Linked ids are expanded depth-first in MultiCodeIds order. For example, a
               // multi-code linking plain codes 7 and 9 yields code 7's AdaCode, then code 9's.
               if (proccode.IsMultiCode)
               {
                  proccode.MultiCodeIds.ForEach(i =>
                  {
                     retv.AddRange(ResolveProcedureCodeData(i));
                  });
               }
               else
               {
                  retv.Add(proccode.AdaCode);
               }
            }
         }

         return retv;
      }

      public override bool SupportDeletes()
      {
         return false;
      }

      #region Implementation of IDataQueryable

      public string GetLastModDateSelect(DateTime lastModTime, List<Tuple<string, object>> queryParams)
      {
         throw new NotSupportedException();
      }

      public string GetMinMaxSelectQuery(int min, int max)
      {
         throw new NotSupportedException();
      }

      public DataObjectBase Populate(IDataReader rdr)
      {
         return PopulateFromReader(rdr);
      }

      #endregion

   }
}
