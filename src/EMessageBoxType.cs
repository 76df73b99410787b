/// <summary>
/// Two message box kinds with implicit values: OK is 0 and OKCancel is 1.
/// </summary>
public enum EMessageBoxType
{
    OK,
    OKCancel,
}
