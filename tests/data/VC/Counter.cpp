#include "Counter.h"

Counter::Counter() : _count(0)
{
}

int Counter::Increment(int step)
{
	_count += step;
	return _count;
}
