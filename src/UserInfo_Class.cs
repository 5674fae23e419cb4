/*
 * Keeps the user's e-mail, licence key, licensed flag and display scale factor in a config file
 * that UserInfo opens once in its constructor. Getters always read from that file, defaulting to
 * empty text, false or 1 when a key is missing. Each setter writes its keys and saves immediately.
 * Dispose releases the config file and the utility object through DisposeManaged.
 */
using System;
using System.Linq;

public class UserInfoData
{
	public string email;
	public string license_key;
    public bool licensed;  
    public float autoscale_factor;
}
//-------------------------------------------------------------------------------------------------
public class UserInfo : IDisposable
{
	private Utils utils;
	private ConfigFile cfg_file;
	private UserInfoData user_info_data;

	public UserInfo()
	{
		user_info_data = new UserInfoData();
		utils = new Utils();	
		cfg_file = new ConfigFile("app_resu_noitamrofni");
	}
//-------------------------------------------------------------------------------------------------
	private void DisposeManaged()
	{
		if(utils != null) utils.Dispose();
		if(cfg_file != null) cfg_file.Dispose();		
	}
//-------------------------------------------------------------------------------------------------
	public UserInfoData Get_All()
	{	
		// Refills and returns the same UserInfoData object on every call, so a caller holding an
		// earlier result sees it change.
		user_info_data.email = cfg_file.ReadKeyStr("email","");
		user_info_data.license_key = cfg_file.ReadKeyStr("license_key","");
		user_info_data.licensed = cfg_file.ReadKeyBool("licensed",false);
		user_info_data.autoscale_factor = cfg_file.ReadKeyFloat("autoscale_factor",1);
		return user_info_data;
	}
//-------------------------------------------------------------------------------------------------
	public string Get_Email()
	{	
		return cfg_file.ReadKeyStr("email","");
	}
//-------------------------------------------------------------------------------------------------
	public float Get_AutoScale_Factor()
	{	
		return cfg_file.ReadKeyFloat("autoscale_factor",1);
	}
//-------------------------------------------------------------------------------------------------
	public void Set_All(UserInfoData _user_info_data)
	{
		// The caller's object replaces the held one. All four keys are then written and saved with
		// a single SaveToFile.
		user_info_data = _user_info_data;
		cfg_file.WriteKeyStr("email",user_info_data.email);
		cfg_file.WriteKeyStr("license_key",user_info_data.license_key);
		cfg_file.WriteKeyBool("licensed",user_info_data.licensed);
		cfg_file.WriteKeyFloat("autoscale_factor",user_info_data.autoscale_factor);
		cfg_file.SaveToFile();
	}
//-------------------------------------------------------------------------------------------------
	public void Set_AutoScale_Factor(float autoscale_factor)
	{
		// Factors outside 1 to 2 become 1: 1.5 is kept, while 2.5 or 0.8 are stored as 1.
		if(autoscale_factor<1 || autoscale_factor >2) autoscale_factor = 1;
		cfg_file.WriteKeyFloat("autoscale_factor",autoscale_factor);
		cfg_file.SaveToFile();
	}
//-------------------------------------------------------------------------------------------------
	// Dispose Stuff
	// -------------
	// the following code implements the IDispoable interface
	// as recommended by microsoft at
	// http://msdn.microsoft.com/en-us/library/system.idisposable.aspx
	// ---------------------------------------------------------------------	
	protected virtual void Dispose(bool disposing)
	{
		if (disposing) // if explicit call from within program
		{	// dispose managed resources
			// Reached only through the public Dispose. No finalizer exists, so the non-disposing
			// path does nothing.
			DisposeManaged();
		}	
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
