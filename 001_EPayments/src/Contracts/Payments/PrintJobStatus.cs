/*
 * Maps print job states to fixed integers 0 through 6, each with a Description attribute that
 * carries its display text. The enum is nested, so callers write
 * PrintJobStatusModel.PrintJobStatus.
 */
using System.ComponentModel;

namespace EPayments.Contracts.Payments
{
    public class PrintJobStatusModel
    {
        public enum PrintJobStatus
        {
            /// <summary>
            /// The explicit numbers keep every stored or sent value tied to the same state even if
            /// the members are reordered.
            /// </summary>
            [Description( "In Queue" )] IN_QUEUE = 0
          , [Description( "Printing" )] PRINTING = 1
          , [Description( "Done" )] DONE = 2
          , [Description( "Error" )] ERROR = 3
          , [Description( "Unknown" )] UNKNOWN = 4
          , [Description( "Not Found" )] NOT_FOUND = 5
          , [Description( "No Receipt" )] NO_RECEIPT = 6
        }
    }
}
