namespace SE
{
    public class MASTER_DATA
    {
        /// <summary>
        /// Material ids a mine can give besides its own (MineMaster.GetOutMaterialId); 0 is the
        /// unset out_mat_id.
        /// </summary>
        public enum MATERIAL
        {
            RED = 1,
            HIT = 2,
        }
    }
}
