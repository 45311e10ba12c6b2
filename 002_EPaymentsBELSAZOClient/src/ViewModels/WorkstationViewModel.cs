/*
 * Plain holder for the default card and receipt device IDs; the empty constructor leaves both at
 * 0.
 */
using EPayments.WebAPI.Contracts;
using System.Windows;
using System.Windows.Threading;

namespace EPaymentsBELSAZOClient.ViewModels
{
	public class WorkstationViewModel
    {
        public WorkstationViewModel()
        {
        }

        public int DefaultCardDeviceId{ get; set; }

        public int DefaultReceiptDeviceId { get; set; }
    }
}
