// Stand-in do cliente do jogo wyd.exe, que nao pode ser tido aqui.
// So grava a pasta em que foi iniciado em wyd-iniciado.txt, nessa mesma pasta, e sai.
using System;
using System.IO;

namespace PelnoLin
{
    internal static class Wyd
    {
        private static void Main()
        {
            File.WriteAllText("wyd-iniciado.txt", Environment.CurrentDirectory);
        }
    }
}
