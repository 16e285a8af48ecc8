using System.Windows;

namespace ChessTournamentManager
{
    public partial class App : Application
    {
    }
}
