#include <stdlib.h>
#include "helpers.h"
#import "msxml6.dll" named_guids

int Sum(int count, int *values)
{
	int total = 0;
	for (int i = 0; i < count; i++)
		total += values[i];
	return total;
}
