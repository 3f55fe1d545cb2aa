#include <stdio.h>

__declspec(dllexport) int Add(int a, int b)
{
	return a + b;
}

__declspec(dllexport) void Hello(const char *name)
{
	printf("Hello %s\n", name);
}

__declspec(dllexport) int Total(int count, int * values)
{
	return count;
}
