/*
 * Add-in entry point that registers the instruction templates command.
 */
namespace ValleTia.InstructionTemplates
{
  public static class Main
  {
    public static void AddinMain()
    {
      InstructionTemplatesWindow.Register();
    }
  }
}
