// Stand-in for Stan's Assets' result model (SA.Common.Models.Result): whether a plug-in request succeeded.
namespace SA.Common.Models
{
    public class Result
    {
        public Result(bool isSucceeded)
        {
            IsSucceeded = isSucceeded;
        }

        public bool IsSucceeded { get; private set; }
    }
}
