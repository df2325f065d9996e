/*
 * Pairs an alignment value with its localized display name, picked once in the constructor.
 */
namespace ModuleConfigurator.ViewModel
{
	using System;
    
    using Properties;

    public class Alignment
    {
  
	    public Alignment(EAlignment type)
	    {
	        Type = type;
	        switch (Type)
	        {
	            case EAlignment.Horizontal:
	                Name = Resources.TabsPanelViewModel_Horizontal;
	                break;
	            case EAlignment.Vertical:
	                Name = Resources.TabsPanelViewModel_Vertical;
	                break;
	            default:
	                // Values other than Horizontal and Vertical are rejected, so Name is never
	                // left unset.
	                throw new ArgumentOutOfRangeException();
	        }
	    }

	    public EAlignment Type { get; }
        
        public string Name { get; }

    }
}
