namespace Zaltara.Client.Entities.Variables
{
    /// <summary>
    /// A variable of an MMOItem. It adds nothing to the Variable contract.
    /// </summary>
    public interface IMMOItemVariable : Variable
    {
    }
}
