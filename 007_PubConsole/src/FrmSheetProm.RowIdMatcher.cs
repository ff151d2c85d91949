/*
 * Holds one row id and reports whether a given row id equals it.
 */
namespace PubConsole
{
    public partial class FrmSheetProm : FrmBase
    {
        private sealed class RowIdMatcher
        {
            // Methods
            public RowIdMatcher()
            {
            }

            /// <summary>
            /// Set row_id first; until then it stays 0, so only 0 matches.
            /// </summary>
            public bool Matches(int rowId)
            {
                return (rowId == this.row_id);
            }

            // Fields
            public int row_id;
        }
    }
}
