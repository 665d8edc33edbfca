/*
 * Describes one column header and builds its display label from a one-based position, an optional
 * prefix and the header text.
 */
namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    public class ColumnHeader
    {
        public int ColumnIndex
        {
            get;
            set;
        }

        public string HeaderPrefix
        {
            get;
            set;
        }

        public string HeaderText
        {
            get;
            set;
        }

        /// <summary>
        /// A ColumnIndex of -1 marks the header as unset, and Label then returns an empty string.
        /// </summary>
        public ColumnHeader()
        {
            ColumnIndex = -1;
            HeaderPrefix = "";
            HeaderText = "";
        }

        public string Label
        {
            get
            {
                if (this.ColumnIndex == -1)
                {
                    return "";
                }
                else if (string.IsNullOrEmpty(this.HeaderPrefix))
                {
                    // ColumnIndex is shown one-based. For example, index 2 with text Load gives
                    // "[3] Load", and adding the prefix Phase A gives "[3] Phase A: Load".
                    return string.Format("[{0}] {1}", this.ColumnIndex + 1, this.HeaderText);
                }
                else
                {
                    return string.Format("[{0}] {1}: {2}", this.ColumnIndex + 1, this.HeaderPrefix, this.HeaderText);
                }
            }
        }
    }
}
