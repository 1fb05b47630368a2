/// <summary>
/// Names eleven numbered group .bin files and two parameter files, usrparam and suspendparam, as
/// static strings. They are neither readonly nor const, so any code can reassign them at run time.
/// </summary>
public class SVFileName{
  public static string GROUP01_NAME = "gr01.bin";
  public static string GROUP02_NAME = "gr02.bin";
  public static string GROUP03_NAME = "gr03.bin";
  public static string GROUP04_NAME = "gr04.bin";
  public static string GROUP05_NAME = "gr05.bin";
  public static string GROUP06_NAME = "gr06.bin";
  public static string GROUP07_NAME = "gr07.bin";
  public static string GROUP08_NAME = "gr08.bin";
  public static string GROUP09_NAME = "gr09.bin";
  public static string GROUP10_NAME = "gr10.bin";
  public static string GROUP11_NAME = "gr11.bin";

  public static string USRPARAM_NAME = "usrparam.bin";
  public static string SUSPENDPARAM_NAME = "suspendparam.bin";
}
