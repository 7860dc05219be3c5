/*
 * Appends timestamped entries to view\applog.txt under the application root, but only while
 * view\enableapplog.xml exists there, so adding or removing that file turns logging on or off.
 * Constructing a LogWriter writes its message at once: LogWrite checks the switch and opens the
 * file, then Log formats one entry onto the writer. Errors at each level are caught and dropped,
 * so callers see no exception from logging.
 */
using System;  
 using System.IO;  
 using System.Web;  
   
 namespace EasyPayMobile.Services  
 {  
     public class LogWriter  
     {  
         private string m_logPath = string.Empty;
         public LogWriter(string logMessage)
         {
             LogWrite(logMessage);
         }
         public void LogWrite(string logMessage)
         {

             try
             {
                 #region Application Log Switch
                 string buildpath = System.Web.HttpRuntime.AppDomainAppPath + "view\\enableapplog.xml";
                 if (File.Exists(buildpath))
                 {
                     m_logPath = System.Web.HttpRuntime.AppDomainAppPath + "view\\applog.txt";
                     // Create a writer and open the file:
                     try
                     {
                         // AppendText creates the file when it is missing, and the using block
                         // closes it after each entry, so no handle stays open between calls.
                         using (StreamWriter w = File.AppendText(m_logPath))
                         {
                             Log(logMessage, w);
                         }
                     }
                     catch (Exception ex)
                     {

                     }

                 }

                 #endregion

             }
             catch (Exception ex)
             {               

             }
         }

         public void Log(string logMessage, TextWriter txtWriter)
         {
             try
             {
                 txtWriter.Write("\r\nLog Entry : ");
                 txtWriter.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                     DateTime.Now.ToLongDateString());
                 txtWriter.WriteLine("  :{0}", logMessage);
                 txtWriter.WriteLine("-------------------------------");
             }
             catch (Exception ex)
             {
             }
         }
     }  
 }
