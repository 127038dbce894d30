using System;


using System.Windows.Forms;



namespace CalraNia.GpsTrainer
{
	public class OneInstance:IDisposable
  {
		/// <summary>
		/// Stays null except on Windows CE, where Dispose then does nothing.
		/// </summary>
		private Object o=null;
		public OneInstance(Form mainForm)
		{

      if (Environment.OSVersion.Platform == System.PlatformID.WinCE)
      {
        o=new OneInstanceWce(mainForm);
      }
		  
		  
		}
		
  	public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    
    private void Dispose(bool disposing)
    {
    	if (o!=null)
    	{
    		((OneInstanceWce)o).Dispose();
    		// Cleared so repeated Dispose calls do nothing.
    		o=null;
    	}
    }    
  	}
}
