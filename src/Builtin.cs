/// <summary>
/// Holds a single public static long value that any code can read or overwrite.
/// </summary>
static class Builtin
{
  public static long CompileTime = 639131325488644635;
}
