namespace jalletro
{
    public partial class Sebienreport : BLL.BllDisposable
    {
        public Sebienreport()
        {

        }
    }
}
