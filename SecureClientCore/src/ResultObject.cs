/*
 * Outcome of an operation: success flag, user message (null becomes empty), numeric Code (0 unless
 * given) and an untyped Data payload that callers cast.
 */
namespace SecureClientCore
{
  public class ResultObject
  {
    public bool Success { get; set; }
    public string Message { get; }
    public int Code { get; }
    public object Data { get; set; }

    public ResultObject(bool success) : this(success, "") { }

    public ResultObject(bool success, string message) : this(success, message, 0) { }

    public ResultObject(bool success, string message, int code)
    {
      Success = success;
      Message = message ?? "";
      Code = code;
    }
  }
}
