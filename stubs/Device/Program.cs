// Stand-in for the phone: boots the app, then runs one command a line from standard input and prints the screen after each.
using System;

namespace Device
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone();
            Console.WriteLine(Run(phone.Boot));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                    Console.WriteLine(Run(() => phone.Execute(line)));
            }
        }

        private static string Run(Func<string> command)
        {
            try
            {
                return command();
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
        }
    }
}
