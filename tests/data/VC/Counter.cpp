#include "Counter.h"

Counter::Counter() : _count(0)
{
}

int Counter::Increment(int value)
{
	_count += value;
	return _count;
}
