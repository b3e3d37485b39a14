/*
 * Is told of a received output file through its CSV Header.
 */
using LANMEMEX.ELD.Models.CSV;

namespace LANMEMEX.ELD.Models.Interfaces
{
    public interface IReceiptNotification
    {
        void OutputFileReceived(Header fileHeader);
    }
}
