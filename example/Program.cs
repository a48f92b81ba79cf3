// The start: plays the example level with the input lines read from standard input.
var level = new Level();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length > 0) Console.WriteLine(level.Play(line));
}
