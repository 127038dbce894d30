/*
 * Wraps a single-instance helper for a form, created only on Windows CE and disposed with this
 * object.
 */
using System;


using System.Windows.Forms;



namespace CalraNia.GpsTrainer
{
	public class OneInstance:IDisposable
  {
		private Object wceInstance=null;
		public OneInstance(Form mainForm)
		{

      if (Environment.OSVersion.Platform == System.PlatformID.WinCE)
      {
        wceInstance=new OneInstanceWce(mainForm);
      }
		  
		  
		}
		
  	public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    
    private void Dispose(bool disposing)
    {
    	if (wceInstance!=null)
    	{
    		((OneInstanceWce)wceInstance).Dispose();
    		// Clearing the field makes a second Dispose call skip the helper.
    		wceInstance=null;
    	}
    }    
  	}
}
