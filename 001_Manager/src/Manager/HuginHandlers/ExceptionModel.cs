/*
 * Wraps one settable string, Exception, with a parameterless constructor for serializers.
 */
namespace Manager.HuginHandlers
{
    public class ExceptionModel
    {
        public string Exception { get; set; }
        public ExceptionModel() { }
    }
}
