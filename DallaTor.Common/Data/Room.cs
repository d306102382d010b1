/*
 * Holds an operatory record in public fields and copies it into an OperatoryDTO, where RoomId
 * becomes OperatoryId.
 */
using DallaTor.Common.DTO;

namespace DallaTor.Common.Data
{
    public class Room : DataObjectBase
    {
        public int IdNumber;
        public string RoomId;
        public string Title;


        public override T GetDto<T>()
        {
            OperatoryDTO operatory = new OperatoryDTO { automodifiedtimestamp = automodifiedtimestamp, PracticeID = PracticeID, Title = Title, IdNumber = IdNumber, OperatoryId = RoomId };
            return operatory as T;
        }

    }
}
