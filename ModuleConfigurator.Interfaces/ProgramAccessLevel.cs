namespace ModuleConfigurator.Interfaces
{
	//Класс, описывающий уровень доступа программы
	public class ProgramAccessLevel
	{
		//IsProtected = true означает, что в программе есть доступ к процедурам, защищеным паролем. false - нет
		static public bool IsProtected { get; set; }
	}
}
