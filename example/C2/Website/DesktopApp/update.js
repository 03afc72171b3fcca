// Sample code update of the course's desktop pages
