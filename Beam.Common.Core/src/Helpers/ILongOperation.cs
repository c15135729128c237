/*
 * A settable busy flag plus SetOperationTime, which takes a duration in milliseconds.
 */
namespace Beam.Common.Core.Helpers
{
	public interface ILongOperation
	{
        #region Properties

        bool IsBusy { get; set; }

        #endregion

        #region Methods

        void SetOperationTime(long milliseconds);

		#endregion
	}
}
